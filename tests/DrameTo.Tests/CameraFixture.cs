using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;

namespace DrameTo.Tests;

/// <summary>
/// Starts the camera stand-in (stubs/camera/camera.py) on free ports, from a copy of its factory
/// seed, for the tests of the "camera" collection; stops it afterwards.
/// </summary>
public sealed class CameraFixture : IDisposable
{
    public static readonly string RepoRoot = FindRepoRoot();
    public const string Ip = "127.0.0.1";
    public const string User = "admin";
    public const string Password = "admin123";

    private readonly Process process;
    private readonly string stateDir = Directory.CreateTempSubdirectory("camera").FullName;

    public ushort ControlPort { get; }
    public int HttpPort { get; }
    public int RtspPort { get; }

    public CameraFixture()
    {
        var seed = JObject.Parse(File.ReadAllText(Path.Combine(RepoRoot, "stubs/camera/factory.json")));
        ControlPort = (ushort)FreePort();
        HttpPort = FreePort();
        RtspPort = FreePort();
        // The seed must hold a "ports" object, or this throws; the keys keep the seed's own
        // spelling.
        seed["ports"]!["ControlPort"] = ControlPort;
        seed["ports"]!["HttpPort"] = HttpPort;
        seed["ports"]!["RTSPPort"] = RtspPort;
        File.WriteAllText(Path.Combine(stateDir, "factory.json"), seed.ToString());
        process = Process.Start(new ProcessStartInfo("/usr/bin/python3")
        {
            ArgumentList = { Path.Combine(RepoRoot, "stubs/camera/camera.py"), "--state-dir", stateDir },
            RedirectStandardOutput = true,
            RedirectStandardError = true
        })!;
        // Both pipes are read with empty handlers, so the child's output is drained and a full
        // pipe cannot stall it.
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        WaitForPort(ControlPort);
    }

    /// <summary>Waits until the camera accepts connections again (after a restart).</summary>
    public static void WaitForPort(int port, int timeoutMs = 20000)
    {
        var sw = Stopwatch.StartNew();
        while (true)
        {
            // A failed connect is retried every 200 ms only while under the timeout. After that
            // the filter is false and the SocketException escapes, so the default 20000 ms allows
            // about 100 attempts.
            try
            {
                using var client = new TcpClient();
                client.Connect(Ip, port);
                return;
            }
            catch (SocketException) when (sw.ElapsedMilliseconds < timeoutMs)
            {
                Thread.Sleep(200);
            }
        }
    }

    private static int FreePort()
    {
        // Port 0 lets the OS pick a free loopback port, which is released again so the camera can
        // bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string FindRepoRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test binaries to the first folder holding README.md; if there is none,
        // dir becomes null and this throws.
        while (!File.Exists(Path.Combine(dir!.FullName, "README.md")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }

    public void Dispose()
    {
        // Waiting for the exit first means the state directory is no longer in use when it is
        // deleted.
        process.Kill(entireProcessTree: true);
        process.WaitForExit();
        Directory.Delete(stateDir, recursive: true);
    }
}

[CollectionDefinition("camera")]
public class CameraCollection : ICollectionFixture<CameraFixture>
{
}
