// Proposed tests for issue 6 (device settings tab): tests/DrameTo.Tests/DeviceSettingsTests.cs.
// They use the lead's CameraFixture / Session helpers: one short test per job, through the main
// window's DeviceSettingsTabViewModel against the camera stand-in, each read back with a second
// BeldaVoModel session; then the view model's input rules (IP, mask, NTP address/port/interval).
// The jobs that restart the camera (network, ports, CVBS) wait for the program's own reconnect
// (10 s + pings + 5 s), so they take 15 to 40 s each; network and ports are put back afterwards.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BeldaVo;
using BraneTia;
using DrameTo.Controls;
using DrameTo.ViewModels;
using DrameTo.Views;
using Newtonsoft.Json.Linq;

namespace DrameTo.Tests;

[Collection("camera")]
public class DeviceSettingsTests(CameraFixture camera)
{
    /// <summary>Reads the camera's state through a session of its own.</summary>
    private T Read<T>(Func<BeldaVoModel, T> get, string ip = CameraFixture.Ip, ushort port = 0)
    {
        var model = new BeldaVoModel();
        Assert.True(model.Connect(ip, port == 0 ? camera.ControlPort : port, CameraFixture.User, CameraFixture.Password));
        try { return get(model); } finally { model.Disconnect(); }
    }

    private async Task<DeviceSettingsTabViewModel> LoginAsync() => (await Session.LoginAsync(camera)).DeviceSettingsTabVm;

    /// <summary>
    /// After the program reconnects to a restarted camera, its 1 s connection timer notices the new
    /// session and loads every setting again (the apply baselines too); waits for that.
    /// </summary>
    private static async Task WaitForReload()
    {
        var main = Session.Main;
        for (int i = 0; i < 50 && !main.IsConnecting; i++)
            await Task.Delay(100);
        await Session.WaitUntil(() => !main.IsConnecting);
    }

    // Job 1: a DNS change is stored as is; an IP change restarts the camera and the program reconnects there.
    [AvaloniaFact]
    public async Task NetworkApply()
    {
        var vm = await LoginAsync();
        await vm.RefreshNetworkSettingsButtonPressedAsync();
        var sent = ((JObject)JObject.Parse(vm.NetworkSettings!.Serialize())["data"]![0]!).Properties().Select(p => p.Name).ToList();
        Assert.Contains("ipproto", sent);       // the request names the field as the camera does,
        Assert.DoesNotContain("Ipproto", sent); // without the C# name beside it
        vm.NetworkSettings!.Data[0].Dns1 = "127.0.0.63";
        Assert.Empty(await Session.AnsweringDialogs(() => vm.ApplyNetworkSettingsButtonPressedAsync(null!)));
        Assert.Equal("127.0.0.63", Read(m => m.GetNetworkSettings(1)).Data[0].Dns1);

        foreach (var ip in new[] { "127.0.0.2", CameraFixture.Ip })
        {
            vm.NetworkSettings!.Data[0].Ip = ip;
            Assert.Single(await Session.AnsweringDialogs(() => vm.ApplyNetworkSettingsButtonPressedAsync(null!), "Yes"));
            await WaitForReload();
            Assert.True(App.ModelServices.IsCameraConnected);
            Assert.Equal(ip, App.ModelServices.Login.Ip);
            Assert.Equal(ip, Read(m => m.GetNetworkSettings(1), ip).Data[0].Ip);
        }
    }

    // Job 2: the camera stores the ports and the program reconnects on the new control port.
    [AvaloniaFact]
    public async Task PortsApply()
    {
        var vm = await LoginAsync();
        await vm.RefreshPortSettingsButtonPressedAsync(null!);
        Assert.Equal(camera.ControlPort.ToString(), vm.ControlPort);

        // An edit answered No applies nothing and leaves login usable.
        vm.HttpPort = (camera.HttpPort + 1).ToString();
        Assert.Single(await Session.AnsweringDialogs(() => vm.ApplyPortSettingsButtonPressedAsync(null!), "No"));
        Assert.True(Session.Main.LoginButtonEnabled);
        Assert.Equal(camera.HttpPort, Read(m => m.GetPortSettings()).Http);
        await vm.RefreshPortSettingsButtonPressedAsync(null!);

        foreach (var port in new[] { (ushort)(camera.ControlPort + 1), camera.ControlPort })
        {
            vm.ControlPort = port.ToString();
            Assert.Single(await Session.AnsweringDialogs(() => vm.ApplyPortSettingsButtonPressedAsync(null!), "Yes"));
            await WaitForReload();
            Assert.True(App.ModelServices.IsCameraConnected);
            Assert.Equal(port.ToString(), App.ModelServices.Login.Cport);
            Assert.Equal(port, Read(m => m.GetPortSettings(), port: port).Control);
        }
    }

    // Job 3: time zone and DST are applied, a bad NTP port is refused, the clock syncs to the PC and both clocks run.
    [AvaloniaFact]
    public async Task DateTimeApply()
    {
        var vm = await LoginAsync();
        await vm.RefreshDateAndTimeButtonPressedAsync();
        var zone = vm.TimeZoneCapCollection.First(z => z.TimeZoneID != vm.SelectedTimeZone!.TimeZoneID);
        vm.SelectedTimeZone = zone;
        vm.SelectedTimeZoneSettings!.DSTOpenFlag = true;
        vm.SelectedTimeZoneSettings.BeginMonth = 4;
        vm.NtpSettings!.Enable = true;
        vm.NtpSettings.Ip = "127.0.0.1";
        vm.NtpIntervalText = "60";
        vm.NtpPortText = "12a";

        Assert.Single(await Session.AnsweringDialogs(() => vm.ApplyDateTimeButtonPressedAsync(null!)));
        Assert.NotEmpty(vm.NtpPortErrMsg!);
        var tz = Read(m => m.GetTimeZoneSettings());
        Assert.Equal((zone.TimeZoneID, true, 4), (tz.TimeZone, tz.DSTOpenFlag, tz.BeginMonth));
        Assert.False(Read(m => m.GetNtpServerSettings()).Enable);

        vm.NtpPortText = "1123";
        Assert.Empty(await Session.AnsweringDialogs(() => vm.ApplyDateTimeButtonPressedAsync(null!)));
        Assert.Equal((true, 1123), (Read(m => m.GetNtpServerSettings()).Enable, Read(m => m.GetNtpServerSettings()).Port));

        // Pressed while the PC clock shows second 59: the added second carries into the minute.
        while (!vm.PcTimeStr.EndsWith(":59")) await Task.Delay(100);
        Assert.Empty(await Session.AnsweringDialogs(() => vm.SetCameraTimeToPcTimeButtonPressedAsync(null!)));
        var t = Read(m => m.GetDeviceTime());
        var camTime = new DateTime(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second);
        Assert.InRange((camTime - DateTime.Now).TotalSeconds, -5, 5);

        var (dev, pc) = (vm.DevTimeStr, vm.PcTimeStr);
        await Task.Delay(2500);
        Assert.NotEqual(dev, vm.DevTimeStr);
        Assert.NotEqual(pc, vm.PcTimeStr);
    }

    // Job 4: switching PAL/NTSC restarts the camera and the program reconnects.
    [AvaloniaFact]
    public async Task CvbsApply()
    {
        var vm = await LoginAsync();
        await vm.FetchCvbsSettingsAsync();
        int wanted = vm.SelectedVideoSystem == (int)CVBSSettings.VideoSystemEnum.PAL ? (int)CVBSSettings.VideoSystemEnum.NTSC : (int)CVBSSettings.VideoSystemEnum.PAL;
        vm.SelectedVideoSystem = wanted;

        Assert.Single(await Session.AnsweringDialogs(() => vm.ApplyCvbsSettingsButtonPressedAsync(null!), "Yes"));
        await WaitForReload();
        Assert.True(App.ModelServices.IsCameraConnected);
        var cvbs = Read(m => m.GetCVBSSettings());
        Assert.Equal((wanted, wanted == 0 ? 60 : 50), (cvbs.VideoSystem, cvbs.Frequency));
    }

    /// <summary>Shows the OSD section of the device settings tab and returns that tab.</summary>
    private static async Task<DeviceSettingsTab> ShowOsdSection()
    {
        var window = App.WindowManager.MainView;
        await window.SwitchTabs(3);
        Dispatcher.UIThread.RunJobs();
        var tab = window.DeviceTabControl!;
        tab.FindControl<TabControl>("DeviceSettingsTabControl")!.SelectedIndex = 4;
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        return tab;
    }

    // Job 5: refresh shows the overlays; a dragged overlay with a new text is stored, and a refresh shows it again.
    [AvaloniaFact]
    public async Task OsdDragAndApply()
    {
        var vm = await LoginAsync();
        var tab = await ShowOsdSection();
        await vm.RefreshOSDButtonPressedAsync();
        Assert.True(vm.OsdOverlays![1].Enabled);
        var before = Read(m => m.GetOSDSettings()).OsdUserParam.CanvasProperList[1].AreaParam;

        var window = App.WindowManager.MainView;
        var overlay = tab.FindControl<DraggableBorder>("CustomOverlay1")!;
        var from = overlay.TranslatePoint(new Point(3, 3), window)!.Value;
        window.MouseDown(from, MouseButton.Left);
        window.MouseMove(from + new Point(48, -54));   // 10 % right, 20 % up in the 480x270 preview
        window.MouseUp(from + new Point(48, -54), MouseButton.Left);
        vm.OsdOverlays[1].Text = "Gate-North";
        await vm.ApplyOSDButtonPressedAsync();

        var canvas = Read(m => m.GetOSDSettings()).OsdUserParam.CanvasProperList[1];
        Assert.Equal("Gate-North", canvas.OsdInfoList[0].Info);
        Assert.Equal(before.TopX + 10, canvas.AreaParam.TopX, 0.5);
        Assert.Equal(before.TopY - 20, canvas.AreaParam.TopY, 0.5);

        vm.OsdOverlays[1].Text = string.Empty;
        await vm.RefreshOSDButtonPressedAsync();
        Assert.Equal("Gate-North", vm.OsdOverlays[1].Text);
        Assert.Equal(canvas.AreaParam.TopX, tab.GetCustomOverlayRawPosition(0).Item1, 0.5);
    }

    // Job 6: the advanced window shows sizes and transparency by name; what is chosen there is stored on apply.
    [AvaloniaFact]
    public async Task AdvancedOsdWindow()
    {
        var vm = await LoginAsync();
        await vm.RefreshOSDButtonPressedAsync();
        vm.AdvancedOSDSettingsButtonPressed();
        var window = App.WindowManager.MainView.OwnedWindows.OfType<AdvancedOSDSettingsWindow>().Single();
        var combos = window.GetLogicalDescendants().OfType<ComboBox>().ToList();
        var size = combos.First(c => c.Classes.Contains("Size"));   // custom text 1
        var transparency = combos.Last();

        size.SelectedItem = 64;
        transparency.SelectedItem = 32;
        window.UpdateLayout();
        Assert.Contains(size.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Large");
        Assert.Contains(transparency.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Semi-opaque");

        var close = window.FindControl<Button>("CloseAdvancedSettingsButton")!;
        Assert.True(close.IsEffectivelyVisible);
        close.Command!.Execute(close.CommandParameter);
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(App.WindowManager.MainView.OwnedWindows.OfType<AdvancedOSDSettingsWindow>());
        await vm.ApplyOSDButtonPressedAsync();

        var osd = Read(m => m.GetOSDSettings()).OsdUserParam;
        Assert.Equal(64, osd.CanvasProperList[1].FontHeight);
        Assert.Equal(32, osd.OsdGlobalParam.OsdFontTransparency);
    }

    // Input rules. A view model of its own, never fetched: a valid entry reaches the restart question
    // (answered No, so nothing is sent), an invalid one the "invalid settings" message.
    [AvaloniaTheory]
    [InlineData("127.0.0.2", "255.0.0.0", true, true)]
    [InlineData("127.0.0.2", "255.255.255.128", true, true)]
    [InlineData("127.0.0.256", "255.0.0.0", false, true)]
    [InlineData("127.0.0", "255.0.0.0", false, true)]
    [InlineData("camera.local", "255.0.0.0", false, true)]
    [InlineData("127.0.0.2", "255.0.255.0", true, false)]
    [InlineData("127.0.0.2", "255.255.255.129", true, false)]
    [InlineData("127.0.0.2", "", true, false)]
    public async Task NetworkInputRules(string ip, string mask, bool ipValid, bool maskValid)
    {
        _ = Session.Main;   // the message boxes need the main window on screen
        var vm = new DeviceSettingsTabViewModel();
        vm.NetworkSettings!.Data = [new NetworkSettings.NetworkSettingsItem { Ip = ip, Netmask = mask, Gw = "127.0.0.254", Dns1 = "127.0.0.53", Dns2 = "127.0.0.54" }];

        var shown = await Session.AnsweringDialogs(() => vm.ApplyNetworkSettingsButtonPressedAsync(null!), "No");

        Assert.Single(shown);
        Assert.Equal(ipValid, string.IsNullOrEmpty(vm.IpErrMsg));
        Assert.Equal(maskValid, string.IsNullOrEmpty(vm.NetMaskErrMsg));
        Assert.Equal(ipValid && maskValid, shown[0] == Localization.LocalizationManager.Instance["ViewModel.DeviceSettingsTabViewModel.Message.RestartRequiredConfirm"]);
    }

    [AvaloniaTheory]
    [InlineData(true, "127.0.0.1", "123", "60", "", "", "")]
    [InlineData(true, "ntp.example", "123", "60", "addr", "", "")]
    [InlineData(true, "127.0.0.1", "12a", "60", "", "port", "")]
    [InlineData(true, "127.0.0.1", "", "60", "", "port", "")]
    [InlineData(true, "127.0.0.1", "123", "1.5", "", "", "interval")]
    [InlineData(true, "127.0.0.1", "123", "", "", "", "interval")]
    [InlineData(false, "ntp.example", "x", "y", "", "", "")]   // nothing is checked while NTP is off
    public async Task NtpInputRules(bool enable, string ip, string port, string interval, string addrErr, string portErr, string intervalErr)
    {
        _ = Session.Main;
        var vm = new DeviceSettingsTabViewModel();
        vm.NtpSettings = new NtpServerSettings { Enable = enable, Ip = ip };
        vm.NtpPortText = port;
        vm.NtpIntervalText = interval;

        await Session.AnsweringDialogs(() => vm.ApplyNtpSettingsAsync());

        Assert.Equal(addrErr != "", !string.IsNullOrEmpty(vm.NtpAddrErrMsg));
        Assert.Equal(portErr != "", !string.IsNullOrEmpty(vm.NtpPortErrMsg));
        Assert.Equal(intervalErr != "", !string.IsNullOrEmpty(vm.NtpSyncIntErrMsg));
    }
}
