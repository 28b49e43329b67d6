using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using System;
using System.IO;
using Avalonia.Logging;
using NLog;

namespace DrameTo
{
    internal class Program
    {
        // Initialize logger for the Main program entry point
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        // Avalonia Initialization
        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<App>()
                             .UsePlatformDetect()
                             .LogToTrace(LogEventLevel.Warning);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // Load NLog configuration from the NLog.config file
                LogManager.LoadConfiguration("NLog.config");
                Logger.Info("Application Starting...");

                // GStreamer is configured and initialized before Avalonia starts, so the
                // environment variables are in place when the runtime first loads.
                ConfigureGStreamer();

                BuildAvaloniaApp()
                    // Initializing avalonia UI and initializing our App object with its params
                    .StartWithClassicDesktopLifetime(args);

            }
            catch (Exception ex)
            {
                // Log unhandled exceptions
                Logger.Fatal(ex, "Fatal Exception in Main");
            }
            finally
            {
                // Ensure all logs are flushed and log files are closed
                LogManager.Shutdown();
            }
        }

        private static void ConfigureGStreamer()
        {
            // GSTREAMER
            // Set the GStreamer plugin path
            string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string gstreamerDir = Path.Combine(appDirectory, "gstreamer");
            string binDir = Path.Combine(gstreamerDir, "bin");
            string pluginPath = Path.Combine(gstreamerDir, "lib", "gstreamer-1.0");
            string pluginScanner = Path.Combine(gstreamerDir, "libexec", "gstreamer-1.0", "gst-plugin-scanner.exe");

            // Prepend gstreamer bin directory to PATH so it's first in the search paths
            var currentPath = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            // Prepending makes the bundled GStreamer libraries win over any system-wide install
            // found later on PATH.
            Environment.SetEnvironmentVariable("PATH", binDir + Path.PathSeparator + currentPath);

            // Pointing the system plugin path at the bundled folder keeps GStreamer from loading
            // plugins from a system install.
            Environment.SetEnvironmentVariable("GST_PLUGIN_SYSTEM_PATH", pluginPath);
            Environment.SetEnvironmentVariable("GST_PLUGIN_SCANNER", pluginScanner);

            // Initialize GStreamer
            Gst.Application.Init();
        }

    }
}
