// Issues 9 (user settings tab) and 10 (maintenance tab, settings manager), proposed as
// tests/DrameTo.Tests/UserAndMaintenanceTests.cs. They use the project's CameraFixture ("camera"
// collection) and Session helpers; the restart/reset/firmware/abort jobs run against their own
// camera (a second CameraFixture) so the shared one keeps its state. Each restart job waits for
// the program's own ReconnectCamera (about 20 s).
using System.ComponentModel.DataAnnotations;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using BeldaVo;
using DrameTo.Localization;
using DrameTo.Models;
using DrameTo.Services;
using DrameTo.Validation;
using DrameTo.ViewModels;
using Newtonsoft.Json.Linq;

namespace DrameTo.Tests;

/// <summary>
/// Shares the "camera" collection; each test deletes the users it adds so the shared camera's list
/// ends as it began.
/// </summary>
[Collection("camera")]
public class UserSettingsTests(CameraFixture camera)
{
    private static string L(string key) => LocalizationManager.Instance[key];
    private static string Yes => L("Common.Button.Yes");
    /// <summary>
    /// The user settings tab view model of the given main view model.
    /// </summary>
    private static UserSettingsTabViewModel Tab(MainWindowViewModel vm) => vm.UserSettingsTabVm;

    /// <summary>
    /// Reads the list straight from the camera and returns null when no user has that name;
    /// SingleOrDefault throws if two share it.
    /// </summary>
    private static UserPrivilegeSettings.User CameraUser(string name) =>
        App.ModelServices.Model.GetUserPrivilegeSettings().UserList.SingleOrDefault(u => u.UserName == name)!;

    /// <summary>
    /// Adds a user on the camera directly, past the tab; the three numbers after the group are 0,
    /// the description is empty, and each code becomes a privilege entry with empty text, zeros and
    /// an empty list.
    /// </summary>
    private static void AddDirect(string name, string password, string group, params string[] codes) =>
        App.ModelServices.Model.AddUser(new UserPrivilegeSettings.User(name, password, group, 0, 0, 0, "",
            codes.Select(c => new UserPrivilegeSettings.PrivilegeInfo(c, "", 0, 0, new List<int>())).ToList()));

    /// <summary>
    /// Logs in on a new model of its own so the program's session is left alone, and disconnects
    /// only when that login worked.
    /// </summary>
    private static bool CanLogIn(CameraFixture cam, string user, string password)
    {
        var m = new BeldaVoModel();
        var ok = m.Connect(CameraFixture.Ip, cam.ControlPort, user, password);
        if (ok) m.Disconnect();
        return ok;
    }

    [AvaloniaFact]
    public async Task TheTabListsTheCameraUsersWithTheirGroups()
    {
        var vm = await Session.LoginAsync(camera);
        // Added directly, so the tab sees it only after the fetch below.
        AddDirect("lister", "Lister#1", "Media user", "9100000001");

        Assert.True(await Tab(vm).FetchUserPrivilegeSettingsAsync());

        // The first row is the admin, in SuperAdmin and marked view-only.
        Assert.Equal(("admin", "SuperAdmin", true), (Tab(vm).Users[0].Username, Tab(vm).Users[0].Groups, Tab(vm).Users[0].ViewOnly));
        var row = Tab(vm).Users.Single(u => u.Username == "lister");
        Assert.Equal(("Media user", false), (row.Groups, row.ViewOnly));
        // serialized for the camera, the list carries the camera's key names only
        var sent = JObject.Parse(App.ModelServices.Model.GetUserPrivilegeSettings().Serialize());
        Assert.Equal(["camera_id", "ptz_id", "type", "user_list"], sent.Properties().Select(p => p.Name).Order(StringComparer.Ordinal));
        Assert.Equal(["desc", "group_name", "lock_flag", "lock_time", "multi_login_flag", "password", "privilege_list", "user_name"],
            ((JObject)sent["user_list"]![0]!).Properties().Select(p => p.Name).Order(StringComparer.Ordinal));
        // Deletes the user so the camera's list ends as it began.
        App.ModelServices.Model.DeleteUser(CameraUser("lister"));
    }

    [AvaloniaFact]
    public async Task AddUserRefusesBadPasswordsAddsAValidOneAndItsLoginSeesOnlyItsTabs()
    {
        var vm = await Session.LoginAsync(camera);
        var add = new AddUserWindowViewModel { Username = "oper9", Description = "operator",
            PrivilegeLevel = L("ViewModel.AddUserWindowViewModel.PrivilegeLevel.Operator") };
        add.PrivilegeDisplayInfoCollection.Single(p => p.Code == "9100000002").IsGranted = false;   // no sensor settings

        // Each bad pair is refused with its message and no user is created: a confirmation that
        // differs, three characters against the minimum of 5, and a '<'.
        foreach (var (pw, confirm, message) in new[]
                 {
                     ("Oper#1234", "Oper#1235", L("Validation.NewPasswordsDoNotMatch")),
                     ("ab1", "ab1", string.Format(L("Validation.PasswordMinLength"), "", 5)),
                     ("ab<c12", "ab<c12", L("Validation.PasswordInvalidChars")),
                 })
        {
            (add.Password, add.ConfirmPassword) = (pw, confirm);
            // ApplyButtonPressedAsync takes the button as its argument; a new Button is enough
            // here.
            Assert.Equal([message], await Session.AnsweringDialogs(() => add.ApplyButtonPressedAsync(new Button())));
            Assert.Null(CameraUser("oper9"));
        }

        (add.Password, add.ConfirmPassword) = ("Oper#1234", "Oper#1234");
        // A valid password adds the user, reports success by name, stores the Operator group and
        // appears in the tab's list.
        var texts = await Session.AnsweringDialogs(() => add.ApplyButtonPressedAsync(new Button()));

        Assert.Equal([string.Format(L("ViewModel.AddUserWindowViewModel.Message.AddUserSuccessFormat"), "oper9")], texts);
        Assert.Equal("Operator", CameraUser("oper9").GroupName);
        Assert.Contains(Tab(vm).Users, u => u.Username == "oper9" && u.Groups == "Operator");

        // Logs out as admin and in again as the new user, since LoginAsync switches whenever the
        // user name differs.
        vm = await Session.LoginAsync(camera, "oper9", "Oper#1234");
        await Session.WaitUntil(() => vm.SettingsConfigPermitted);     // the login sequence assigns the rights
        Assert.True(vm.LiveViewPermitted && vm.SettingsConfigPermitted && vm.SysMaintenancePermitted);
        // The sensor settings and privilege manager rights are off for this user.
        Assert.False(vm.SensorSettingsPermitted || vm.PrivilegeManagerPermitted);

        // Back to admin before deleting the user.
        await Session.LoginAsync(camera);
        App.ModelServices.Model.DeleteUser(CameraUser("oper9"));
    }

    [AvaloniaFact]
    public async Task ModifyStoresGroupPrivilegesAndPasswordAndTheAdminOpensReadOnly()
    {
        var vm = await Session.LoginAsync(camera);
        // Starts as an Operator with one privilege and the password Mod9#old.
        AddDirect("mod9", "Mod9#old", "Operator", "9100000001");
        await Tab(vm).FetchUserPrivilegeSettingsAsync();

        // Opening the admin gives a read-only view: the view-settings title and a single privilege
        // level option.
        var admin = new ModifyUserWindowViewModel(Tab(vm).UserPrivilegeSettings.UserList, "admin");
        Assert.True(admin.IsAdminUser);
        Assert.Equal(L("ViewModel.ModifyUserWindowViewModel.Title.ViewUserSettings"), admin.TitleText);
        Assert.Single(admin.PrivilegeLevelOptions);

        // Moves the user to Administrators, changes the description and sets a new password
        // through IsPasswordModified.
        var modify = new ModifyUserWindowViewModel(Tab(vm).UserPrivilegeSettings.UserList, "mod9")
        {
            SelectedPrivilegeLevel = L("ViewModel.ModifyUserWindowViewModel.PrivilegeLevel.Administrators"),
            UserDescription = "now admin", IsPasswordModified = true, NewPswd = "Mod9#new", ConfirmNewPswd = "Mod9#new"
        };
        // Grants privilege 9600000001 as well.
        modify.PrivDisplayInfoCollection.Single(p => p.Code == "9600000001").IsGranted = true;
        // No box is shown: the modify succeeds quietly.
        Assert.Empty(await Session.AnsweringDialogs(() => modify.ApplyButtonPressedAsync(new Button())));

        var stored = CameraUser("mod9");
        Assert.Equal(("Administrators", "now admin"), (stored.GroupName, stored.Desc));
        Assert.Contains(stored.PrivilegeList, p => p.Privilege == "9600000001");
        Assert.Contains(Tab(vm).Users, u => u.Username == "mod9" && u.Groups == "Administrators");
        // A separate login proves the new password works and the old one no longer does.
        Assert.True(CanLogIn(camera, "mod9", "Mod9#new"));
        Assert.False(CanLogIn(camera, "mod9", "Mod9#old"));
        App.ModelServices.Model.DeleteUser(stored);
    }

    [AvaloniaFact]
    public async Task DeleteAfterTheConfirmationRemovesTheUser()
    {
        var vm = await Session.LoginAsync(camera);
        AddDirect("gone9", "Gone9#pass", "Operator", "9100000001");
        AddDirect("del9", "Del9#pass", "Operator", "9100000001");
        AddDirect("next9", "Next9#pass", "Operator", "9100000001");
        await Tab(vm).FetchUserPrivilegeSettingsAsync();
        // gone9 is deleted after the fetch, so the tab's list is stale when del9 is deleted.
        App.ModelServices.Model.DeleteUser(CameraUser("gone9"));     // the camera's list changes after the fetch

        // Yes answers the confirmation; a box with no Yes button is closed instead.
        var texts = await Session.AnsweringDialogs(() => Tab(vm).DeleteUserButtonPressedAsync(Tab(vm).Users.Single(u => u.Username == "del9")), Yes);

        Assert.Equal(2, texts.Count);                      // the confirmation, then the result
        Assert.Null(CameraUser("del9"));
        // next9, listed after del9, survives, so only the chosen user was removed even from the
        // stale list.
        Assert.NotNull(CameraUser("next9"));
        Assert.DoesNotContain(Tab(vm).Users, u => u.Username == "del9");

        // The built-in admin row is not in the fetched list: it is asked about, then left alone.
        Assert.Single(await Session.AnsweringDialogs(() => Tab(vm).DeleteUserButtonPressedAsync(Tab(vm).Users[0]), Yes));
        App.ModelServices.Model.DeleteUser(CameraUser("next9"));
    }

    [AvaloniaFact]
    public async Task ModifyKeepsTheGroupAndRightsAcrossALanguageChange()
    {
        var vm = await Session.LoginAsync(camera);
        AddDirect("lang9", "Lang9#pass", "Media user", "9100000001");
        await Tab(vm).FetchUserPrivilegeSettingsAsync();
        // The modify view model is built while the old culture is active.
        var modify = new ModifyUserWindowViewModel(Tab(vm).UserPrivilegeSettings.UserList, "lang9");
        var culture = LocalizationManager.Instance.CurrentCulture;

        // Switches to Japanese; the selected level must follow into the new language.
        LocalizationManager.Instance.ChangeCulture(System.Globalization.CultureInfo.GetCultureInfo("ja-JP"));
        try
        {
            // SelectedPrivilegeLevel now equals the Japanese text for Media user.
            Assert.Equal(L("ViewModel.ModifyUserWindowViewModel.PrivilegeLevel.MediaUser"), modify.SelectedPrivilegeLevel);
            Assert.Empty(await Session.AnsweringDialogs(() => modify.ApplyButtonPressedAsync(new Button())));
        }
        finally
        {
            // Restores the culture in finally so later tests compare against their usual texts.
            LocalizationManager.Instance.ChangeCulture(culture);
        }

        var stored = CameraUser("lang9");
        // The camera keeps the group name "Media user" and the single privilege, so the translated
        // text did not reach it.
        Assert.Equal("Media user", stored.GroupName);
        Assert.Equal(["9100000001"], stored.PrivilegeList.Select(p => p.Privilege));
        App.ModelServices.Model.DeleteUser(stored);
    }

    [AvaloniaFact]
    public async Task ChangeOwnPasswordNeedsTheOldOneLogsOutAndOnlyTheNewOneLogsIn()
    {
        await Session.LoginAsync(camera);
        // A wrong current password: one box, and the session survives.
        var change = new ChangePasswordWindowViewModel { CurrentPassword = "wrong12", NewPassword = "Admin#456", ConfirmNewPassword = "Admin#456" };
        Assert.Single(await Session.AnsweringDialogs(() => change.OnApplyPasswordClicked(new Button())));
        Assert.True(App.ModelServices.IsCameraConnected);

        change.CurrentPassword = CameraFixture.Password;
        // With the right current password the change goes through and the program logs out.
        await Session.AnsweringDialogs(() => change.OnApplyPasswordClicked(new Button()));

        Assert.False(App.ModelServices.IsCameraConnected);
        App.WindowManager.LoginWindow?.Close();        // the lost session brings the login dialog back
        // The old password no longer logs in.
        Assert.False(CanLogIn(camera, CameraFixture.User, CameraFixture.Password));
        await Session.LoginAsync(camera, CameraFixture.User, "Admin#456");
        Assert.True(App.ModelServices.IsCameraConnected);

        // Put the fixture's password back for the other tests.
        Assert.Equal(0, App.ModelServices.Model.ChangePassword("Admin#456", CameraFixture.Password));
        // Logs out so the next LoginAsync connects again with the restored password.
        await Session.LogoutAsync();
    }

    /// <summary>
    /// Each row breaks one rule and expects that rule's message; an empty current password breaks
    /// only the required rule.
    /// </summary>
    [Theory]
    [InlineData("abcde", "abcdf", null, "Validation.NewPasswordsDoNotMatch")]
    [InlineData("abcd", "abcd", null, "Validation.PasswordMinLength")]
    [InlineData("abcdefghijklmnopqrstu", "abcdefghijklmnopqrstu", null, "Validation.PasswordMaxLength")]
    [InlineData("abc;de", "abc;de", null, "Validation.PasswordInvalidChars")]
    [InlineData("abc\\de", "abc\\de", null, "Validation.PasswordInvalidChars")]
    [InlineData("abcde", "abcde", "abcde", "Validation.NewPasswordMustDiffer")]
    [InlineData("abcde", "abcde", "", "Validation.CurrentPasswordRequired")]
    public void IsPasswordEntryValidRefusesWithTheFirstFailedRule(string pw, string confirm, string? current, string key)
    {
        // IsPasswordEntryValid signals a refusal by throwing UserInputException, not by returning
        // false.
        var ex = Assert.Throws<UserInputException>(() => App.ModelServices.IsPasswordEntryValid(pw, confirm, current));
        // Each message is formatted with an empty field name and a length: 5 for the MinLength key
        // and 20 for the rest; string.Format ignores arguments a text does not use.
        Assert.Equal(string.Format(L(key), "", key.EndsWith("MinLength") ? 5 : 20), ex.Message);
    }

    /// <summary>
    /// Valid entries return true: the four specials ~@#$ pass, and a current password that differs
    /// passes the differ rule.
    /// </summary>
    [Theory]
    [InlineData("abcde", null)]                 // a null current password skips the last two rules
    [InlineData("Ab1~@#$xyz", "older")]
    [InlineData("abcdefghijklmnopqrst", "x")]   // 20 characters is still allowed
    public void IsPasswordEntryValidAcceptsAGoodEntry(string pw, string? current) =>
        Assert.True(App.ModelServices.IsPasswordEntryValid(pw, pw, current));

    /// <summary>
    /// Letters, digits and ~@#$ pass, while a '!', a space and a non-ASCII letter fail.
    /// </summary>
    [Theory]
    [InlineData("Abc123", true)]
    [InlineData("a~b@c#d$", true)]
    [InlineData("", true)]                     // emptiness is left to [Required]
    [InlineData(null, true)]
    [InlineData("abc!12", false)]
    [InlineData("abc 12", false)]
    [InlineData("pässwort", false)]
    public void ValidPasswordCharsUsedAllowsOnlyLettersDigitsAndFourSpecials(string? pw, bool valid)
    {
        var attribute = new ValidPasswordCharsUsedAttribute();
        var result = attribute.GetValidationResult(pw, new ValidationContext(new object()) { DisplayName = "Password" });
        // GetValidationResult returns ValidationResult.Success for valid input; otherwise the
        // result carries the localized invalid-characters message.
        Assert.Equal(valid, result == ValidationResult.Success);
        if (!valid) Assert.Equal(L("Validation.PasswordInvalidChars"), result!.ErrorMessage);
    }
}

[Collection("camera")]
public class MaintenanceTests(CameraFixture camera)
{
    private static string L(string key) => LocalizationManager.Instance[key];
    private static string Yes => L("Common.Button.Yes");
    private static string Ok => L("Common.Button.Ok");

    /// <summary>Runs a job against a camera of its own, then logs out of it.</summary>
    private static async Task OnOwnCamera(Func<CameraFixture, MainWindowViewModel, Task> job)
    {
        // A second camera with its own ports, disposed when the job ends, even after a failure.
        using var own = new CameraFixture();
        try
        {
            // LoginAsync moves the program to the new camera because its control port differs.
            await job(own, await Session.LoginAsync(own));
        }
        finally
        {
            // Logging out in finally leaves the program disconnected, so the next test's
            // LoginAsync connects to whichever camera it needs.
            await Session.LogoutAsync();
        }
    }

    [AvaloniaFact]
    public Task RestartWaitsAndLogsInAgainByItself() => OnOwnCamera(async (own, vm) =>
    {
        // Yes confirms the restart; the checks below expect the program to have reconnected by the
        // time the call returns.
        var texts = await Session.AnsweringDialogs(() => vm.MaintenanceTabVm.RestartCameraButtonPressed(null!), Yes);

        Assert.Equal([L("ViewModel.MaintenanceTabViewModel.Message.CameraRestartConfirm")], texts);
        // Both the program's flag and the model's own connection must be up.
        Assert.True(App.ModelServices.IsCameraConnected && App.ModelServices.Model.IsConnected());
        Assert.False(App.ModelServices.RestartingCamera);
    });

    [AvaloniaTheory]
    [InlineData(true)]
    [InlineData(false)]
    public Task FactoryResetRestoresTheFactoryDataKeepingTheIpSettingsOnlyWhenAsked(bool keepIp) => OnOwnCamera(async (own, vm) =>
    {
        var model = App.ModelServices.Model;
        var general = model.GetGeneralSettings();
        // The device name and DNS are changed directly on the camera so the reset has something to
        // undo.
        general.DeviceName = "Renamed";
        model.SetDeviceName(general);
        var network = model.GetNetworkSettings(1);
        var factoryDns = network.Data[0].Dns1;
        network.Data[0].Dns1 = "9.9.9.9";
        model.ApplyNetworkSettings(network);
        // IsIpReserved chooses whether the reset keeps the network settings.
        vm.MaintenanceTabVm.IsIpReserved = keepIp;

        await Session.AnsweringDialogs(() => vm.MaintenanceTabVm.FactoryResetButtonPressedAsync(null!), Yes);

        Assert.True(App.ModelServices.IsCameraConnected);
        // The name is back to the factory default.
        Assert.Equal("Camera-01", model.GetGeneralSettings().DeviceName);
        // The DNS keeps the changed value only when the IP was reserved; otherwise it returns to
        // the value read before the change.
        Assert.Equal(keepIp ? "9.9.9.9" : factoryDns, model.GetNetworkSettings(1).Data[0].Dns1);
    });

    [AvaloniaFact]
    public Task AFactoryResetThatFailsLeavesTheTabEnabled() => OnOwnCamera(async (own, vm) =>
    {
        App.ModelServices.Model.Disconnect();         // the camera session is gone before the reset

        var texts = await Session.AnsweringDialogs(() => vm.MaintenanceTabVm.FactoryResetButtonPressedAsync(null!), Yes);

        Assert.Equal(2, texts.Count);                 // the confirmation, then the error
        // The tab is enabled again after the failure.
        Assert.True(vm.MaintenanceTabVm.IsUiEnabled);
        // The lost session brings back the login dialog, which is closed here.
        App.WindowManager.LoginWindow?.Close();
    });

    [AvaloniaFact]
    public Task FirmwareUpdateRefusesAnEmptyPathAndAnEmptyFileAndInstallsARealOne() => OnOwnCamera(async (own, vm) =>
    {
        var tab = vm.MaintenanceTabVm;
        // With no path, the missing-path message is among the boxes shown.
        Assert.Contains(L("ViewModel.MaintenanceTabViewModel.Validation.FirmwarePathMissing"),
            await Session.AnsweringDialogs(() => tab.FirmwareUpdateButtonPressed(null!), Ok));

        tab.FwUpdatePath = Path.GetTempFileName();     // empty: the camera refuses it, the program says so
        // Two boxes are answered with OK, and the session stays up.
        Assert.Equal(2, (await Session.AnsweringDialogs(() => tab.FirmwareUpdateButtonPressed(null!), Ok)).Count);
        Assert.True(App.ModelServices.IsCameraConnected);

        // 4096 bytes counting 0 to 255 over and over give a non-empty file the camera accepts.
        File.WriteAllBytes(tab.FwUpdatePath, Enumerable.Range(0, 4096).Select(i => (byte)i).ToArray());
        var texts = await Session.AnsweringDialogs(() => tab.FirmwareUpdateButtonPressed(null!), Ok);

        // Only the upload warning is shown for an accepted file.
        Assert.Equal([L("ViewModel.MaintenanceTabViewModel.Message.FirmwareUploadWarning")], texts);
        Assert.True(App.ModelServices.IsCameraConnected && App.ModelServices.Model.IsConnected());

        // The CGI upload keeps the UI thread free while it waits for the camera.
        var upload = HttpServices.UploadFwMultipart(CameraFixture.Ip, CameraFixture.User, CameraFixture.Password, tab.FwUpdatePath, own.HttpPort);
        var longest = TimeSpan.Zero;
        // Each pass measures the gap between two wakeups of Task.Delay(50); a gap far above 50 ms
        // means the UI thread was busy while the upload ran.
        for (var last = DateTime.UtcNow; !upload.IsCompleted; last = DateTime.UtcNow)
        {
            await Task.Delay(50);
            longest = DateTime.UtcNow - last > longest ? DateTime.UtcNow - last : longest;
        }
        Assert.True(await upload);
        // A gap of 2 s or more fails the test.
        Assert.True(longest < TimeSpan.FromSeconds(2), $"UI thread held for {longest}");
        // Closes the progress window and removes the firmware file.
        App.WindowManager.CloseProgressBarWindow();
        File.Delete(tab.FwUpdatePath);
    });

    [AvaloniaFact]
    public async Task ExportThenImportRestoresTheChosenGroupsIncludingUsersAndTriggers()
    {
        var vm = await Session.LoginAsync(camera);
        var model = App.ModelServices.Model;
        var login = App.ModelServices.Login;
        // The camera's HTTP port comes from its port settings, since the trigger calls go over
        // HTTP.
        var http = (await App.ModelServices.FetchPortSettings()).Http;
        // keep9 with two privileges, which the import must bring back in this order.
        model.AddUser(new UserPrivilegeSettings.User("keep9", "Keep#999", "Operator", 0, 0, 0, "kept",
            [new UserPrivilegeSettings.PrivilegeInfo("9100000001", "", 0, 0, []), new UserPrivilegeSettings.PrivilegeInfo("9500000001", "", 0, 0, [])]));
        var trigger = await HttpServices.FetchSelfCleanSettings(login.Ip, login.Uname, login.Pswd, http);
        trigger.ScheduledSelfClean = true;
        trigger.TimeOneHours = 7;
        trigger.TimeInterval = 90;
        // Schedule slot 1 at hour 7 and an interval of 90 are stored before the export.
        Assert.True(await HttpServices.ApplySelfCleanSettingsAsync(login.Ip, login.Uname, login.Pswd, trigger, http));
        // Exports into a new empty temporary folder, so exactly one file appears there.
        var settings = new SettingsManagementWindowViewModel { ExportSettingsFilepath = Directory.CreateTempSubdirectory().FullName };

        Assert.Equal([L("Common.Message.ExportedCameraSettings")], await Session.AnsweringDialogs(() => settings.ExportButtonPressedAsync(null!)));
        var file = Assert.Single(Directory.GetFiles(settings.ExportSettingsFilepath));
        var deviceId = model.GetGeneralSettings().DeviceId;
        // The file name carries the device id, an eight-digit date and a six-digit time.
        Assert.Matches($"CamSettings_{deviceId}_\\d{{8}}_\\d{{6}}\\.json$", file);
        // Exactly 14 of the file's top-level values are JSON objects.
        Assert.Equal(14, JObject.Parse(File.ReadAllText(file)).Properties().Count(p => p.Value.Type == JTokenType.Object));

        // Change the camera behind the program's back.
        var streams = model.GetStreamSettings(1);
        var bps = streams.Data[0].Bps;
        // Halves the bitrate and sets brightness to 77, or 78 when it is already 77, so both
        // surely differ from the export.
        streams.Data[0].Bps = bps / 2;
        model.ApplyStreamSettings(streams);
        var sensor = model.GetSensorSettings(1);
        var brightness = sensor.ImageSettings.Brightness;
        sensor.ImageSettings.Brightness = brightness == 77 ? 78 : 77;
        model.ApplySensorSettings(sensor);
        // Removes keep9 and adds extra9, so the import has to both restore and remove users.
        model.DeleteUser(model.GetUserPrivilegeSettings().UserList.Single(u => u.UserName == "keep9"));
        model.AddUser(new UserPrivilegeSettings.User("extra9", "Extra#999", "Operator", 0, 0, 0, "", [new UserPrivilegeSettings.PrivilegeInfo("9100000001", "", 0, 0, [])]));
        trigger.ScheduledSelfClean = false;
        trigger.TimeInterval = 30;
        // The trigger schedule is switched off and the interval set to 30.
        Assert.True(await HttpServices.ApplySelfCleanSettingsAsync(login.Ip, login.Uname, login.Pswd, trigger, http));

        settings.ImportSettingsFilepath = file;
        // Network, port and CVBS are left out; importing CVBS restarts the camera, as the abort
        // test below relies on.
        settings.IsImportNetworkSettingsRequested = settings.IsImportPortSettingsRequested = settings.IsImportCvbsSettingsRequested = false;
        // Yes answers the import confirmation.
        var texts = await Session.AnsweringDialogs(() => settings.ImportSettingsButtonPressedAsync(null!), Yes);

        // The last box is the short success message.
        Assert.Equal(L("ViewModel.SettingsManagementWindowViewModel.Message.ImportSuccessShort"), texts.Last());
        Assert.Equal(bps, model.GetStreamSettings(1).Data[0].Bps);
        Assert.Equal(brightness, model.GetSensorSettings(1).ImageSettings.Brightness);
        var users = model.GetUserPrivilegeSettings().UserList;
        var kept = Assert.Single(users, u => u.UserName == "keep9");
        Assert.Equal(["9100000001", "9500000001"], kept.PrivilegeList.Select(p => p.Privilege));
        // extra9 is gone, so the user group replaces the camera's list instead of merging into it.
        Assert.DoesNotContain(users, u => u.UserName == "extra9");
        var restored = await HttpServices.FetchSelfCleanSettings(login.Ip, login.Uname, login.Pswd, http);
        Assert.True(restored.ScheduledSelfClean);
        Assert.Equal((7, 90), (restored.TimeOneHours, restored.TimeInterval));
        // Both import flags are cleared once the import ends.
        Assert.False(vm.IsImportingSettings || App.ModelServices.ImportInProgress);
        model.DeleteUser(kept);
    }

    [AvaloniaFact]
    public async Task ExportWorksForACameraWithAShortSoftwareVersion()
    {
        var vm = await Session.LoginAsync(camera);
        var general = vm.DevInfoTabVm.GeneralCamSettings;
        var version = general.SoftWareInfo;
        // A version with no date field.
        general.SoftWareInfo = "v3.6.0804.1004";
        var settings = new SettingsManagementWindowViewModel { ExportSettingsFilepath = Directory.CreateTempSubdirectory().FullName };
        try
        {
            var texts = await Session.AnsweringDialogs(() => settings.ExportButtonPressedAsync(null!));

            // The export still ends with the success message and writes one file.
            Assert.Equal(L("Common.Message.ExportedCameraSettings"), texts.Last());
            Assert.Single(Directory.GetFiles(settings.ExportSettingsFilepath));
        }
        finally
        {
            // Restored in finally so the shared tab keeps the real version.
            general.SoftWareInfo = version;
        }
    }

    [Fact]
    public void ImportCameraSettingsRefusesFilesThatAreNotSettingsFiles()
    {
        var message = L("View.SettingsManagementWindow.Msg_NotSettingsFile");
        // Binary text, a JSON object with unknown keys, a JSON array and an empty file are each
        // refused with the not-a-settings-file message.
        foreach (var content in new[] { "\u0001\u0002binary", "{\"hello\": 1}", "[1, 2]", "" })
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            Assert.Equal(message, Assert.Throws<InvalidDataException>(() => CameraSettingsIO.ImportCameraSettings(path)).Message);
            File.Delete(path);
        }
        // A missing path throws FileNotFoundException instead.
        Assert.Throws<FileNotFoundException>(() => CameraSettingsIO.ImportCameraSettings(Path.Combine(Path.GetTempPath(), "no-such-settings.json")));
    }

    [AvaloniaFact]
    public async Task TheSettingsManagerShowsTheProgramsMessagesForABadFileAndLeavesNothingImporting()
    {
        var vm = await Session.LoginAsync(camera);
        var settings = new SettingsManagementWindowViewModel();

        // No file chosen: only the required-file message is shown.
        Assert.Equal([L("ViewModel.SettingsManagementWindowViewModel.Validation.SettingsFileRequired")],
            await Session.AnsweringDialogs(() => settings.ImportSettingsButtonPressedAsync(null!), Yes));

        settings.ImportSettingsFilepath = Path.GetTempFileName();
        File.WriteAllText(settings.ImportSettingsFilepath, "{\"hello\": 1}");
        var texts = await Session.AnsweringDialogs(() => settings.ImportSettingsButtonPressedAsync(null!), Yes);

        // A JSON file with no settings groups ends with the not-a-settings-file message.
        Assert.Equal(L("View.SettingsManagementWindow.Msg_NotSettingsFile"), texts.Last());
        // The flags are cleared and the window enabled again after the failed import.
        Assert.False(vm.IsImportingSettings || App.ModelServices.ImportInProgress);
        Assert.True(settings.IsUiEnabled);

        // A network group with no entries throws part way: the OSD preview the import stopped comes back.
        File.WriteAllText(settings.ImportSettingsFilepath, "{\"NetworkSettings\": {\"Data\": []}}");
        // Every group but network is switched off, so the import reaches only the empty network
        // group.
        settings.IsImportCvbsSettingsRequested = settings.IsImportStreamSettingsRequested = settings.IsImportSensorSettingsRequested = settings.IsImportTriggerSettingsRequested = false;
        settings.IsImportDeviceTimeSettingsRequested = settings.IsImportOsdSettingsRequested = settings.IsImportNetworkServiceSettingsRequested = false;
        settings.IsImportUserSettingsRequested = settings.IsImportPortSettingsRequested = false;
        // The OSD preview is on before the import.
        Assert.True(vm.DeviceSettingsTabVm.IsOSDPreviewActive);
        // Two boxes: the confirmation and the error.
        Assert.Equal(2, (await Session.AnsweringDialogs(() => settings.ImportSettingsButtonPressedAsync(null!), Yes)).Count);
        Assert.False(vm.IsImportingSettings || App.ModelServices.ImportInProgress);
        // The preview is on again after the failure.
        Assert.True(vm.DeviceSettingsTabVm.IsOSDPreviewActive);
        File.Delete(settings.ImportSettingsFilepath);
    }

    [AvaloniaFact]
    public Task ClosingTheWindowDuringAnImportAsksAndAborts() => OnOwnCamera(async (own, vm) =>
    {
        var model = App.ModelServices.Model;
        var dir = Directory.CreateTempSubdirectory().FullName;
        var settings = new SettingsManagementWindowViewModel { ExportSettingsFilepath = dir };
        // Exports the current settings to a new folder first.
        await Session.AnsweringDialogs(() => settings.ExportButtonPressedAsync(null!));
        var cvbs = model.GetCVBSSettings();
        cvbs.VideoSystem = 1 - cvbs.VideoSystem;       // importing it back restarts the camera
        model.ApplyCvbsSettings(cvbs);
        // The tab fetches again so the program holds the changed CVBS value.
        await vm.DeviceSettingsTabVm.FetchCvbsSettingsAsync();
        var streams = model.GetStreamSettings(1);
        var bps = streams.Data[0].Bps;
        streams.Data[0].Bps = bps / 2;
        // Halves stream 1's bitrate, which the import would restore if it got that far.
        model.ApplyStreamSettings(streams);

        // Opens the settings manager through the window manager so closing it takes the same path
        // as a user's close.
        App.WindowManager.OpenSettingsManagementWindow();
        var window = App.WindowManager.SettingsManagementWindow!;
        var wvm = (SettingsManagementWindowViewModel)window.DataContext!;
        wvm.ImportSettingsFilepath = Directory.GetFiles(dir).Single();
        wvm.IsImportNetworkSettingsRequested = wvm.IsImportPortSettingsRequested = false;
        var restarting = L("ViewModel.SettingsManagementWindowViewModel.Status.RestartingCamera");

        var texts = await Session.AnsweringDialogs(async () =>
        {
            var import = wvm.ImportSettingsButtonPressedAsync(null!);
            // Waits until the import is restarting the camera after the CVBS group.
            await Session.WaitUntil(() => wvm.ImportSettingsStatus == restarting);
            App.WindowManager.CloseSettingsManagementWindow();   // asks, and Yes aborts
            Assert.Same(window, App.WindowManager.SettingsManagementWindow);   // still open while it asks
            // The import is awaited inside the job so AnsweringDialogs keeps answering until it
            // ends.
            await import;
        }, Yes);

        // The abort question is shown, and the last box is the long aborted message.
        Assert.Contains(L("Model.WindowManager.SETTINGS_IMPORT_IS_IN_PROGRESS_DO_YOU_WISH_TO_INTERRUPT_AND_ABORT"), texts);
        Assert.Equal(L("ViewModel.SettingsManagementWindowViewModel.Message.ImportAbortedLong"), texts.Last());
        // The window is gone once the abort has been answered.
        Assert.Null(App.WindowManager.SettingsManagementWindow);
        Assert.False(vm.IsImportingSettings || wvm.UserRequestedAbort);
        // Waits for the restarted camera's control port before a separate connection checks it.
        CameraFixture.WaitForPort(own.ControlPort);
        var check = new BeldaVoModel();
        Assert.True(check.Connect(CameraFixture.Ip, own.ControlPort, CameraFixture.User, CameraFixture.Password));
        Assert.Equal(bps / 2, check.GetStreamSettings(1).Data[0].Bps);   // the group after the abort was not imported
        // cvbs already holds the flipped value, so 1 - cvbs.VideoSystem is the exported one: the
        // CVBS group was imported before the abort.
        Assert.Equal(1 - cvbs.VideoSystem, check.GetCVBSSettings().VideoSystem);
        check.Disconnect();
    });

    [AvaloniaTheory]
    [InlineData(0, "https://www.camera-vendor.example/downloads")]
    [InlineData(1, "gen1-sensor/latest")]                      // SoftWareInfo part 3 is 0804
    [InlineData(2, "gen1-sensor-module-web-interface-manual")]
    public async Task ALinkWithNoUrlHandlerShowsTheProgramsMessage(int link, string url)
    {
        var tab = (await Session.LoginAsync(camera)).MaintenanceTabVm;
        // PATH is saved here and put back in finally.
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", "/nonexistent");   // no xdg-open and friends
        try
        {
            var texts = await Session.AnsweringDialogs(async () =>
            {
                // Link 0 is the website, 1 the firmware download and 2 the web interface manual.
                await (link == 0 ? tab.WebsiteUrlClicked() : link == 1 ? tab.CameraFirmwareDownloadWebsiteUrlClicked() : tab.WebInterfaceManualWebsiteUrlClicked());
                await Task.Delay(1500);                // OpenWebsite is async void
            });
            // The single box contains the link's expected text.
            Assert.Contains(url, Assert.Single(texts));
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }
}
