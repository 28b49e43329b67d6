using Avalonia.Headless.XUnit;

namespace DrameTo.Tests;

public class StartupTests
{
    [AvaloniaFact]
    public void MainWindowOpensWithTheLoginDialogOverIt()
    {
        var vm = Session.OpenMainWindow();

        Assert.NotNull(App.WindowManager.MainView);
        Assert.Same(vm, App.WindowManager.MainView.DataContext);
        Assert.True(App.WindowManager.LoginWindow?.IsVisible);
        Assert.False(vm.IsMainTabControlEnabled);
    }
}
