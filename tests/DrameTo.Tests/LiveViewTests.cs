using System.Runtime.InteropServices;
using Avalonia.Headless.XUnit;
using DrameTo.LiveView;
using DrameTo.Localization;
using DrameTo.ViewModels;

namespace DrameTo.Tests;

/// <summary>
/// Live view (issue 11): the program's RTSPGStreamerClient plays the camera stand-in's RTSP streams
/// through the d3d11videosink stand-in (GST_PLUGIN_PATH must name stubs/gstreamer-sharp/plugins).
/// The headless platform has no window handle, so the clients draw into an X window of the tests'
/// own on the xvfb-run display. LiveViewWindowViewModel supplies the stream
/// configuration the live view window and the OSD preview hand to their RTSPControl.
/// </summary>
[Collection("camera")]
public class LiveViewTests(CameraFixture camera)
{
    private static string L(string key) => LocalizationManager.Instance[key];

    static LiveViewTests() => Gst.Application.Init();

    [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
    [DllImport("libX11.so.6")] private static extern IntPtr XCreateSimpleWindow(IntPtr display, IntPtr parent, int x, int y, uint width, uint height, uint border, ulong borderColor, ulong background);
    [DllImport("libX11.so.6")] private static extern int XMapWindow(IntPtr display, IntPtr window);
    [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
    [DllImport("libgstreamer-1.0.so.0")] private static extern IntPtr gst_registry_get();
    [DllImport("libgstreamer-1.0.so.0")] private static extern IntPtr gst_registry_lookup_feature(IntPtr registry, string name);
    [DllImport("libgstreamer-1.0.so.0")] private static extern void gst_registry_remove_feature(IntPtr registry, IntPtr feature);
    [DllImport("libgstreamer-1.0.so.0")] private static extern bool gst_registry_add_feature(IntPtr registry, IntPtr feature);

    /// <summary>
    /// A mapped 640x480 X window, as the live view's NativeControlHost gives one. (With no handle
    /// Debian's X11 sink opens a window of its own, whose XInput request Xvfb refuses, and Xlib's
    /// default error handler then ends the test process.)
    /// </summary>
    private static readonly Lazy<IntPtr> Window = new(() =>
    {
        IntPtr display = XOpenDisplay(IntPtr.Zero);
        Assert.NotEqual(IntPtr.Zero, display); // run under xvfb-run
        IntPtr window = XCreateSimpleWindow(display, XDefaultRootWindow(display), 0, 0, 640, 480, 0, 0, 0);
        XMapWindow(display, window);
        XFlush(display);
        return window;
    });

    /// <summary>Connects a client the way RTSPControl.BuildPipeline does.</summary>
    private static RTSPGStreamerClient Play(RTSPStreamConfiguration c)
    {
        Assert.NotNull(Gst.ElementFactory.Make("d3d11videosink", null)); // GST_PLUGIN_PATH unset?
        var client = new RTSPGStreamerClient(c.PipelineType);
        client.Connect(c.Ip, c.Port, c.Uname, c.Pswd, c.StreamID, Window.Value);
        return client;
    }

    private static RTSPStreamConfiguration Stream(CameraFixture cam, int id, RTSPPipelineType type, string password = CameraFixture.Password) => new()
    {
        Ip = CameraFixture.Ip, Port = (ushort)cam.RtspPort, Uname = CameraFixture.User, Pswd = password, StreamID = id, PipelineType = type
    };

    /// <summary>Polls the bus as RTSPControl's timer does (one message a poll) until the state is reached.</summary>
    private static async Task<bool> Reaches(RTSPGStreamerClient client, RTSPClientStates state, int timeoutMs = 60000)
    {
        for (var end = DateTime.UtcNow.AddMilliseconds(timeoutMs); DateTime.UtcNow < end; await Task.Delay(20))
        {
            client.UpdateConnectionStatus();
            if (client.ClientState == state)
                return true;
        }
        return false;
    }

    private static void Stop(RTSPGStreamerClient client)
    {
        client.Disconnect();
        client.DestroyPipeline();
    }

    [Theory]
    [InlineData(1, RTSPPipelineType.H264)]
    [InlineData(2, RTSPPipelineType.H265)]
    public async Task AStreamReachesConnected(int stream, RTSPPipelineType type)
    {
        var client = Play(Stream(camera, stream, type));
        try
        {
            Assert.Equal(RTSPClientStates.Connecting, client.ClientState);
            Assert.True(await Reaches(client, RTSPClientStates.Connected));
            await Task.Delay(2000); // frames reach the sink and are drawn into the window
        }
        finally { Stop(client); }
    }

    [Fact]
    public async Task APasswordWithTheAllowedSpecialCharactersConnects()
    {
        var model = new BeldaVo.BeldaVoModel();
        Assert.True(model.Connect(CameraFixture.Ip, camera.ControlPort, CameraFixture.User, CameraFixture.Password));
        var user = new BeldaVo.UserPrivilegeSettings.User("viewer", "Ab1~@#$xyz", "Media user", 0, 0, 0, "", []);
        Assert.Equal(0, model.AddUser(user));
        var c = Stream(camera, 1, RTSPPipelineType.H264, user.Password);
        c.Uname = user.UserName;
        var client = Play(c);
        try { Assert.True(await Reaches(client, RTSPClientStates.Connected, 20000)); }
        finally { Stop(client); model.DeleteUser(user); model.Disconnect(); }
    }

    [Fact]
    public async Task AWrongPasswordNeverConnects()
    {
        var client = Play(Stream(camera, 1, RTSPPipelineType.H264, "wrong-pass"));
        try
        {
            Assert.False(await Reaches(client, RTSPClientStates.Connected, 15000));
        }
        finally { Stop(client); }
    }

    [Fact]
    public void AMissingVideoSinkPluginLeavesTheClientDisconnected()
    {
        IntPtr registry = gst_registry_get(), sink = gst_registry_lookup_feature(registry, "d3d11videosink");
        Assert.NotEqual(IntPtr.Zero, sink); // GST_PLUGIN_PATH unset?
        gst_registry_remove_feature(registry, sink); // as on a machine without the plugin
        try
        {
            var client = new RTSPGStreamerClient(RTSPPipelineType.H264);
            client.Connect(CameraFixture.Ip, (ushort)camera.RtspPort, CameraFixture.User, CameraFixture.Password, 1, Window.Value);
            Assert.Equal(RTSPClientStates.Disconnected, client.ClientState);
        }
        finally { gst_registry_add_feature(registry, sink); }
    }

    [Fact]
    public async Task StoppingTheCameraWhilePlayingDisconnects()
    {
        var lost = new CameraFixture();
        var client = Play(Stream(lost, 1, RTSPPipelineType.H264));
        try
        {
            Assert.True(await Reaches(client, RTSPClientStates.Connected));
            lost.Dispose();
            // EOS (or the watchdog's 5 s error) takes the client to Disconnected.
            Assert.True(await Reaches(client, RTSPClientStates.Disconnected, 30000));
        }
        finally { Stop(client); }
    }

    [AvaloniaFact]
    public async Task TheLiveViewOpensOnStreamOneAndTheSelectionSwitchesStreamAndCodec()
    {
        await Session.LoginAsync(camera);
        var settings = await App.ModelServices.FetchSelectedStreamSettings();
        var codecs = settings.Data.Select(d => d.VEnc).ToArray();
        // H264, H265 and MJPEG on streams 1 to 3, as the stream settings tab sets them
        (settings.Data[0].VEnc, settings.Data[1].VEnc, settings.Data[2].VEnc) = (1, 8, 2);
        Assert.True(await App.ModelServices.ApplyStreamSettings(settings));
        try
        {
            var vm = new LiveViewWindowViewModel("live");
            vm.OnLiveViewOpened();
            await Session.WaitUntil(() => vm.RtspStreamConfiguration.Port == camera.RtspPort);
            var expected = new[] { RTSPPipelineType.H264, RTSPPipelineType.H265, RTSPPipelineType.MJPEG };
            for (int i = 0; i < 3; i++)
            {
                if (i > 0)
                {
                    var before = vm.RtspStreamConfiguration;
                    vm.SelectedStreamIndex = i;
                    await Session.WaitUntil(() => vm.RtspStreamConfiguration != before);
                }
                var c = vm.RtspStreamConfiguration;
                Assert.Equal((i + 1, expected[i], CameraFixture.Ip), (c.StreamID, c.PipelineType, c.Ip));
                var client = Play(c);
                try { Assert.True(await Reaches(client, RTSPClientStates.Connected)); }
                finally { Stop(client); }
            }
        }
        finally
        {
            (settings.Data[0].VEnc, settings.Data[1].VEnc, settings.Data[2].VEnc) = (codecs[0], codecs[1], codecs[2]);
            await App.ModelServices.ApplyStreamSettings(settings);
        }
    }

    [AvaloniaFact]
    public async Task TheOsdPreviewPlaysTheLiveStream()
    {
        var main = await Session.LoginAsync(camera);
        main.DeviceSettingsTabVm.StartOSDPreview();
        var vm = Assert.IsType<LiveViewWindowViewModel>(main.DeviceSettingsTabVm.OSDPreview!.DataContext);
        vm.OnLiveViewOpened(); // what OSDPreview does once it is on screen
        await Session.WaitUntil(() => vm.RtspStreamConfiguration.Port == camera.RtspPort);
        var client = Play(vm.RtspStreamConfiguration);
        try { Assert.True(await Reaches(client, RTSPClientStates.Connected)); }
        finally { Stop(client); }
    }

    [AvaloniaFact]
    public async Task SelfCleanFromTheLiveViewRunsTheTriggerAndReportsIt()
    {
        var main = await Session.LoginAsync(camera);
        await Session.WaitUntil(() => !main.TriggerSettingsTabVm.IsTriggerCooldown);
        var shown = new List<string>();
        App.ModelServices.PropertyChanged += (_, e) => { if (e.PropertyName == "ActionStatusText") shown.Add(App.ModelServices.ActionStatusText); };

        var texts = await Session.AnsweringDialogs(() => new LiveViewWindowViewModel("live").OnSelfCleanTrigger());

        Assert.Empty(texts);
        Assert.Contains(L("ViewModel.TriggerSettingsTabViewModel.Status.SelfCleanTriggered"), shown);
    }
}
