// Proposed tests for issue 7 (trigger settings tab and the camera's HTTP CGI).
// Uses CameraFixture and Session (LoginAsync, AnsweringDialogs) from tests/DrameTo.Tests. The
// camera's device log (where the stand-in records each alarm-output pulse with the action its
// alarmTime selects) is read from the camera's control port: nothing in the program reads it back.
using System.Net.Sockets;
using Avalonia.Headless.XUnit;
using BeldaVo;
using DrameTo.Localization;
using DrameTo.Models;
using DrameTo.Services;
using Newtonsoft.Json.Linq;

namespace DrameTo.Tests;

/// <summary>
/// Shares the "camera" collection with the other test classes, so xUnit runs them one after another
/// against the same fixture.
/// </summary>
[Collection("camera")]
public class TriggerSettingsTests(CameraFixture camera)
{
    /// <summary>
    /// The HTTP calls below take address and credentials explicitly, not from the program's login.
    /// </summary>
    private const string Ip = CameraFixture.Ip, User = CameraFixture.User, Pswd = CameraFixture.Password;
    private static string L(string key) => LocalizationManager.Instance[key];

    /// <summary>The descriptions in the camera's device log, oldest first.</summary>
    private List<string> DeviceLog()
    {
        // A separate TCP connection to the camera's control port, apart from the program's
        // session.
        using var client = new TcpClient(Ip, camera.ControlPort);
        using var stream = client.GetStream();
        using var reader = new StreamReader(stream);
        using var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
        // Sends one request as a single line of compact JSON with "fn" and "args" and reads
        // exactly one line back as the reply; AutoFlush and the "\n" newline send each request out
        // at once.
        JObject Call(string fn, params object[] args)
        {
            writer.WriteLine(new JObject { ["fn"] = fn, ["args"] = JArray.FromObject(args) }.ToString(Newtonsoft.Json.Formatting.None));
            return JObject.Parse(reader.ReadLine()!);
        }
        // The connection must log in first; status 0 means success.
        Assert.Equal(0, (int)Call("sdks_dev_conn", User, Pswd)["status"]!);
        // The result field is itself a JSON string and is parsed a second time; each entry in its
        // log_list carries a desc text.
        var log = JObject.Parse((string)Call("sdks_get_device_log", "{}")["result"]!);
        return log["log_list"]!.Select(e => (string)e["desc"]!).ToList();
    }

    /// <summary>Pulses alarm output 1 by hand and returns the action the camera ran.</summary>
    private async Task<string> FireAndReadAction()
    {
        // Counts the entries before the pulse so only new ones are looked at; this relies on the
        // log only growing.
        int before = DeviceLog().Count;
        Assert.True(await HttpServices.IssueManualTriggerAsync(Ip, User, Pswd, camera.HttpPort));
        // Exactly one new entry must start with "alarm out 1 pulsed"; Assert.Single fails on none
        // and on more than one.
        return Assert.Single(DeviceLog().Skip(before).Where(d => d.StartsWith("alarm out 1 pulsed")));
    }

    /// <summary>Every status-bar text shown from now on (the status bar clears itself 5 s after a
    /// message and the sequences hold their cooldown longer, so the texts are recorded).</summary>
    private static List<string> StatusTexts()
    {
        // Each call adds its own handler, and the list records every ActionStatusText the program
        // sets from then on, in order.
        var seen = new List<string>();
        App.ModelServices.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(CameraServices.ActionStatusText)) seen.Add(App.ModelServices.ActionStatusText);
        };
        return seen;
    }

    [AvaloniaFact]
    public async Task ResetTriggerCaptureSettings_ConfiguresTheAlarmBackToSelfClean()
    {
        var vm = (await Session.LoginAsync(camera)).TriggerSettingsTabVm;
        var status = StatusTexts();
        // Sets the alarm to the LED-toggle duration first, so the reset has something to undo.
        Assert.True(await HttpServices.ConfigureAlarmSettings(Ip, User, Pswd, camera.HttpPort, CameraServices.AlarmDurationLEDToggle));

        // ExecuteAsync runs the reset command and awaits its task.
        await vm.ResetCleanSettingsCommand.ExecuteAsync(null);

        Assert.Contains(L("ViewModel.TriggerSettingsTabViewModel.Status.ResetTriggerSettings"), status);
        // A manual pulse now runs self-clean, showing the alarm was configured back.
        Assert.Contains("300 ms: self-clean", await FireAndReadAction());
    }

    [AvaloniaFact]
    public async Task TestSelfClean_FiresOneSelfCleanAndReportsIt()
    {
        var vm = (await Session.LoginAsync(camera)).TriggerSettingsTabVm;
        var status = StatusTexts();
        // The log is counted before the command so the new entries can be picked out as in
        // FireAndReadAction.
        int before = DeviceLog().Count;

        await vm.TriggerSelfCleanCommand.ExecuteAsync(null);

        Assert.Contains("300 ms: self-clean", Assert.Single(DeviceLog().Skip(before).Where(d => d.StartsWith("alarm out 1 pulsed"))));
        Assert.Contains(L("ViewModel.TriggerSettingsTabViewModel.Status.SelfCleanTriggered"), status);
        // The cooldown has ended by the time the command's task completes.
        Assert.False(vm.IsTriggerCooldown);
    }

    [AvaloniaFact]
    public async Task LedPowerModeToggle_AsksFirst_ThenTogglesAndRestoresSelfClean()
    {
        var vm = (await Session.LoginAsync(camera)).TriggerSettingsTabVm;
        var status = StatusTexts();
        int before = DeviceLog().Count;

        // Cancel on the confirmation stops the toggle, so no alarm output entry appears.
        var shown = await Session.AnsweringDialogs(() => vm.TriggerLedPowerToggleCommand.ExecuteAsync(null), L("Common.Button.Cancel"));
        Assert.Equal([L("ViewModel.TriggerSettingsTabViewModel.Message.LedPowerToggleConfirm")], shown);
        Assert.DoesNotContain(DeviceLog().Skip(before), d => d.StartsWith("alarm out"));

        // OK this time; only the confirmation box is shown.
        shown = await Session.AnsweringDialogs(() => vm.TriggerLedPowerToggleCommand.ExecuteAsync(null), L("Common.Button.Ok"));
        Assert.Single(shown);

        // The log is read from before the cancelled attempt, so this Single also shows the cancel
        // pulsed nothing.
        Assert.Contains("900 ms: LED power mode toggle", Assert.Single(DeviceLog().Skip(before).Where(d => d.StartsWith("alarm out 1 pulsed"))));
        Assert.Contains(L("ViewModel.TriggerSettingsTabViewModel.Status.LedPowerToggleTriggered"), status);
        // A later manual pulse runs self-clean again, so the command put the alarm duration back.
        Assert.Contains("300 ms: self-clean", await FireAndReadAction());
    }

    [AvaloniaFact]
    public async Task SelfCleanTimer_ApplyThenRefreshShowsTheCameraSettings_UntickedSlotIsOff_AndRefusesABadInterval()
    {
        var vm = (await Session.LoginAsync(camera)).TriggerSettingsTabVm;
        var status = StatusTexts();
        // Timed cleaning every 25 and three schedule slots, of which the third is left unticked.
        vm.TriggerSettings.TimedSelfClean = true;
        vm.TimedCleanInput = "25";
        vm.TriggerSettings.ScheduledSelfClean = true;
        vm.ScheduledClean1 = new TimeSpan(6, 15, 0);
        vm.ScheduledClean2 = new TimeSpan(12, 0, 0);
        vm.ScheduledClean3 = new TimeSpan(23, 45, 0);
        (vm.ScheduledClean1Enabled, vm.ScheduledClean2Enabled, vm.ScheduledClean3Enabled) = (true, true, false);

        await vm.ApplyTimerSettingsCommand.ExecuteAsync(null);

        Assert.Contains(L("ViewModel.TriggerSettingsTabViewModel.Status.TriggerSettingsApplied"), status);
        var onCamera = await HttpServices.FetchSelfCleanSettings(Ip, User, Pswd, camera.HttpPort);
        Assert.True(onCamera.TimedSelfClean && onCamera.ScheduledSelfClean);
        // The unticked third slot reaches the camera as -1 hours and -1 minutes.
        Assert.Equal((25, 6, 15, 12, 0, -1, -1), (onCamera.TimeInterval, onCamera.TimeOneHours, onCamera.TimeOneMinutes,
            onCamera.TimeTwoHours, onCamera.TimeTwoMinutes, onCamera.TimeThreeHours, onCamera.TimeThreeMinutes));

        // These edits, including ticking slot 3, are never applied and must all be replaced by the
        // refresh.
        vm.TimedCleanInput = "99";                    // edited but not applied
        vm.ScheduledClean1 = TimeSpan.Zero;
        vm.ScheduledClean3Enabled = true;
        await vm.RefreshTimerSettingsCommand.ExecuteAsync(null);
        Assert.Equal("25", vm.TimedCleanInput);
        Assert.Equal(new TimeSpan(6, 15, 0), vm.ScheduledClean1);
        // Slot 3 comes back unticked from the -1 the camera holds for it.
        Assert.Equal((true, true, false), (vm.ScheduledClean1Enabled, vm.ScheduledClean2Enabled, vm.ScheduledClean3Enabled));
        Assert.True(vm.TriggerSettings.TimedSelfClean);

        // An imported file whose slot 3 is off keeps it off on the camera.
        var imported = await HttpServices.FetchSelfCleanSettings(Ip, User, Pswd, camera.HttpPort);
        // The settings just fetched, with slot 3 at -1, are imported through the tab.
        Assert.True(await vm.ImportTriggerSettings(imported));
        onCamera = await HttpServices.FetchSelfCleanSettings(Ip, User, Pswd, camera.HttpPort);
        Assert.Equal((6, 15, -1, -1), (onCamera.TimeOneHours, onCamera.TimeOneMinutes, onCamera.TimeThreeHours, onCamera.TimeThreeMinutes));

        // 1441 is out of the allowed interval range: the box shows the validation text and the
        // camera keeps 25.
        vm.TimedCleanInput = "1441";
        var shown = await Session.AnsweringDialogs(() => vm.ApplyTimerSettingsCommand.ExecuteAsync(null));
        Assert.Equal([L("ViewModel.TriggerSettingsTabViewModel.Validation.TriggerIntervalOutOfRange")], shown);
        Assert.Equal(25, (await HttpServices.FetchSelfCleanSettings(Ip, User, Pswd, camera.HttpPort)).TimeInterval);
    }

    [AvaloniaFact]
    public async Task OldFirmware_LeavesTheSelfCleanScheduleOff_AsTheImportDoes()
    {
        var main = await Session.LoginAsync(camera);
        var general = main.DevInfoTabVm.GeneralCamSettings;
        var version = general.SoftWareInfo;
        try
        {
            general.SoftWareInfo = "v3.6.0804.1004.272.0.11.12.3005";  // date field 3005: before 31
            // With this date field the fetch still succeeds, but both cleaning features are
            // switched off.
            Assert.True(await main.TriggerSettingsTabVm.FetchTriggerSettingsAsync());
            Assert.False(main.TriggerSettingsTabVm.TimedCleanFeatureEnabled || main.TriggerSettingsTabVm.ScheduledCleanFeatureEnabled);
            general.SoftWareInfo = "v3.6.0804.1004";  // no date field: the import skips, as the export does
            // With no date field the import passes over the trigger group: it returns true and
            // shows no box.
            Assert.Empty(await Session.AnsweringDialogs(async () => Assert.True(await main.TriggerSettingsTabVm.ImportTriggerSettings(new TriggerSettings()))));
        }
        finally
        {
            // Put back in finally so a failed assertion does not leave the shared tab with the
            // altered version.
            general.SoftWareInfo = version;
        }
        // The real version turns the timed feature back on.
        Assert.True(await main.TriggerSettingsTabVm.FetchTriggerSettingsAsync());
        Assert.True(main.TriggerSettingsTabVm.TimedCleanFeatureEnabled);
    }

    [AvaloniaFact]
    public async Task ErrorCodeReply_BecomesTheProgramsErrorMessage()
    {
        // alarmTime 0 and alarm output 2 are refused by the camera with Error=400.
        var ex = await Assert.ThrowsAsync<DalsanixException>(() => HttpServices.ConfigureAlarmSettings(Ip, User, Pswd, camera.HttpPort, 0));
        // Error=400 in the camera's reply becomes this exception message.
        Assert.Equal("Camera HTTP server error. Error code: 400", ex.Message);
        ex = await Assert.ThrowsAsync<DalsanixException>(() => HttpServices.IssueManualTriggerAsync(Ip, User, Pswd, camera.HttpPort, alarmOutId: 2));
        Assert.Equal("Camera HTTP server error. Error code: 400", ex.Message);
        // TimeInterval 5000 is refused with 400 as well.
        ex = await Assert.ThrowsAsync<DalsanixException>(() => HttpServices.ApplySelfCleanSettingsAsync(Ip, User, Pswd, new TriggerSettings { TimeInterval = 5000 }, camera.HttpPort));
        Assert.Equal("Camera HTTP server error. Error code: 400", ex.Message);
    }

    [AvaloniaFact]
    public async Task WrongCredentials_AreRefusedWithError401()
    {
        // A wrong password on the fetch and an unknown user on the trigger both give 401.
        var ex = await Assert.ThrowsAsync<DalsanixException>(() => HttpServices.FetchSelfCleanSettings(Ip, User, "wrong", camera.HttpPort));
        Assert.Equal("Camera HTTP server error. Error code: 401", ex.Message);
        ex = await Assert.ThrowsAsync<DalsanixException>(() => HttpServices.IssueManualTriggerAsync(Ip, "nobody", Pswd, camera.HttpPort));
        Assert.Equal("Camera HTTP server error. Error code: 401", ex.Message);

        // Through the tab: the reset shows the program's error message to the user.
        var vm = (await Session.LoginAsync(camera)).TriggerSettingsTabVm;
        // Only the program's stored password changes; the session stays connected, so the error
        // comes from the HTTP call the reset makes.
        App.ModelServices.Login.Pswd = "wrong";
        try
        {
            var shown = await Session.AnsweringDialogs(() => vm.ResetCleanSettingsCommand.ExecuteAsync(null));
            Assert.Equal(["Camera HTTP server error. Error code: 401"], shown);
            // The tab's controls are enabled again after the error.
            Assert.True(vm.UiControlsEnabled);
        }
        finally
        {
            // Put back in finally so later logins and HTTP calls use the right password.
            App.ModelServices.Login.Pswd = Pswd;
        }
    }
}
