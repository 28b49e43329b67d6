using Avalonia.Headless.XUnit;
using DrameTo.Localization;
using DrameTo.Models;

namespace DrameTo.Tests;

[Collection("camera")]
public class LoginTests(CameraFixture camera)
{
    private static string L(string key) => LocalizationManager.Instance[key];

    [AvaloniaFact]
    public async Task LoginLoadsTheCameraAndEnablesThePermittedTabs()
    {
        var vm = await Session.LoginAsync(camera);

        Assert.Equal(L("Model.CameraServices.STATUS_CONNECTED"), App.ModelServices.StatusLabelText);
        Assert.True(vm.SettingsConfigPermitted && vm.PrivilegeManagerPermitted && vm.SysMaintenancePermitted);
        Assert.False(string.IsNullOrEmpty(vm.DevInfoTabVm.GeneralCamSettings.SoftWareInfo));
    }

    [AvaloniaTheory]
    [InlineData("admin", "wrong-pass", false)]
    [InlineData("admin", "admin123", true)]
    public async Task AWrongPasswordOrAPortWithoutACameraIsRefused(string user, string password, bool wrongPort)
    {
        await Session.LogoutAsync();
        // A fixture that is created and then disposed at once gives a control port whose camera
        // has been stopped.
        var other = new CameraFixture();
        other.Dispose();
        var port = wrongPort ? other.ControlPort : camera.ControlPort;
        // The login's port field is set to the port this row tests before connecting.
        App.ModelServices.Login.Cport = port.ToString();

        // For the first row this is a wrong password on the live camera; for the second it is the
        // right password on the stopped port. Either way exactly one dialog must be answered and
        // no connection made.
        var texts = await Session.AnsweringDialogs(() => Session.Connect(wrongPort ? other : camera, user, password));

        Assert.False(App.ModelServices.IsCameraConnected);
        Assert.Single(texts);
    }

    [AvaloniaFact]
    public async Task AnEmptyFieldIsRefusedByTheDialog()
    {
        await Session.LogoutAsync();

        var texts = await Session.AnsweringDialogs(() => Session.Connect(camera, CameraFixture.User, string.Empty));

        Assert.False(App.ModelServices.IsCameraConnected);
        // The empty password is caught by the dialog's own check, and this text is the one dialog
        // shown.
        Assert.Equal(["Password not entered."], texts);
    }

    [AvaloniaFact]
    public async Task TheDeviceNameChangesAndIsReadBack()
    {
        var vm = await Session.LoginAsync(camera);
        vm.DevInfoTabVm.GeneralCamSettings.DeviceName = "Gate camera";

        await vm.DevInfoTabVm.SetDeviceName(null!);

        Assert.Equal("Gate camera", (await App.ModelServices.GetGeneralSettings()).DeviceName);

        // A camera lost before the name is sent: the error is shown and the button comes back.
        using (var lost = new CameraFixture())
        {
            await Session.LoginAsync(lost);
            await Session.WaitUntil(() => vm.DevInfoTabVm.SetDeviceNameButtonEnabled);
        }
        // Sending the name to the stopped camera must show exactly one error dialog.
        Assert.Single(await Session.AnsweringDialogs(() => vm.DevInfoTabVm.SetDeviceName(null!)));
        Assert.True(vm.DevInfoTabVm.SetDeviceNameButtonEnabled);
    }

    [AvaloniaFact]
    public async Task LogoutDisconnectsAndALostCameraBringsBackTheLoginDialog()
    {
        await Session.LoginAsync(camera);
        await Session.LogoutAsync();
        Assert.False(App.ModelServices.IsCameraConnected);

        using (var lost = new CameraFixture())
        {
            await Session.LoginAsync(lost);
            // The login window is closed so that the wait below can only pass if losing the camera
            // opens it again.
            App.WindowManager.LoginWindow?.Close();
        }

        await Session.WaitUntil(() => App.WindowManager.LoginWindow != null);
        Assert.False(App.ModelServices.IsCameraConnected);
    }
}
