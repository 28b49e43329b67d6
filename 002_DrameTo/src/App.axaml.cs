/*
 * Sets up the Avalonia desktop app. It removes the DataAnnotations binding validator, creates the
 * main window bound to a new MainWindowViewModel, registers that window with the window manager,
 * and schedules an update check for one second after start. On the first shutdown request, it
 * cancels the request, disconnects the camera if one is connected, and then calls Shutdown itself.
 * A flag makes any later request return straight away.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using DrameTo.Models;
using DrameTo.Services;
using DrameTo.ViewModels;
using DrameTo.Views;
using NLog;

namespace DrameTo
{
    public class App : Application
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set on the first shutdown request and never cleared, so every later request returns at
        /// once.
        /// </summary>
        private bool isShutdownInProgress;

        public static CameraServices ModelServices => CameraServices.Instance;
        public static WindowManager WindowManager => WindowManager.Instance;

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            var validators = BindingPlugins.DataValidators;
            var dataAnnotationsValidator = validators.OfType<DataAnnotationsValidationPlugin>().FirstOrDefault();
            if (dataAnnotationsValidator != null)
            {
                // With this plugin removed, bindings no longer report DataAnnotations validation
                // errors through it.
                validators.Remove(dataAnnotationsValidator);
            }

            // Create and set the MainWindowViewModel explicitly
            var mainWindowViewModel = new MainWindowViewModel();
            
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Get the window instance and connect it to the ViewModel
                desktop.MainWindow = new MainWindow
                {
                    DataContext = mainWindowViewModel
                };
                desktop.ShutdownRequested += Desktop_ShutdownRequested;

                // Initialize model services before its initialization settings
                var modelServices = ModelServices;
                WindowManager.SetMainWindow((MainWindow)desktop.MainWindow);
                // RunOnce fires once on the UI dispatcher one second later, so the check is queued
                // rather than run during startup.
                DispatcherTimer.RunOnce(RunUpdateCheckAsync, TimeSpan.FromSeconds(1));
            }
            
            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>
        /// Wraps the async check so it fits the Action that DispatcherTimer.RunOnce takes.
        /// </summary>
        private async void RunUpdateCheckAsync()
        {
            await UpdateCheckService.CheckForUpdatesAsync();
        }

        private async void Desktop_ShutdownRequested(object? sender, ShutdownRequestedEventArgs e)
        {
            // Prevent re-entry when we call Shutdown(0) again.
            if (isShutdownInProgress)
            {
                return;
            }

            isShutdownInProgress = true;
            // Cancelling keeps the app open while the awaited disconnect below runs; the explicit
            // Shutdown at the end completes the exit.
            e.Cancel = true;

            if (!ModelServices.IsCameraConnected)
            {
                Logger.Info("Shutdown requested. No active camera connection; skipping disconnect.");
            }
            else
            {
                Logger.Info("Shutdown requested. Disconnecting camera...");
                try
                {
                    await ModelServices.DisconnectCam();
                    Logger.Info("Camera disconnect completed.");
                }
                catch (Exception ex)
                {
                    // A failed disconnect is only logged, and shutdown still goes ahead.
                    Logger.Error(ex, "Camera disconnect failed during shutdown.");
                }
            }

            // Shutdown is re-issued only when the sender is a classic desktop lifetime; otherwise
            // the request stays cancelled.
            if (sender is IClassicDesktopStyleApplicationLifetime lifetime)
            {
                lifetime.Shutdown(exitCode: 0);
            }
        }
    }
}
