/*
 * Checks that after a logout the shared main window keeps its view model, shows the login dialog
 * over it and leaves live view disabled.
 */
using Avalonia.Headless.XUnit;

namespace DrameTo.Tests;

[Collection("camera")]
public class StartupTests
{
    [AvaloniaFact]
    public async Task MainWindowOpensWithTheLoginDialogOverIt()
    {
        var vm = Session.Main;
        await Session.LogoutAsync();

        Assert.Same(vm, App.WindowManager.MainView.DataContext);
        Assert.True(App.WindowManager.LoginWindow?.IsVisible);
        Assert.False(vm.LiveViewButtonEnabled);
    }
}
