using Avalonia.Headless.XUnit;

namespace DrameTo.Tests;

[Collection("camera")]
public class StartupTests
{
    [AvaloniaFact]
    public void MainWindowOpensWithTheLoginDialogOverIt()
    {
        var vm = Session.Main;

        Assert.Same(vm, App.WindowManager.MainView.DataContext);
        Assert.True(App.WindowManager.LoginWindow?.IsVisible);
        Assert.False(vm.IsMainTabControlEnabled);
    }
}
