using DrameTo.ViewModels;
using DrameTo.Views;

namespace DrameTo.Tests;

/// <summary>
/// Brings the program up the way App.OnFrameworkInitializationCompleted does, and logs in through
/// the login dialog's view model.
/// </summary>
public static class Session
{
    public static MainWindowViewModel OpenMainWindow()
    {
        App.WindowManager.LoginWindow?.Close();
        var vm = new MainWindowViewModel();
        var window = new MainWindow { DataContext = vm };
        App.WindowManager.SetMainWindow(window);
        window.Show();
        return vm;
    }

    /// <summary>Logs in and loads every setting, as the main window's connection timer does.</summary>
    public static async Task<MainWindowViewModel> LoginAsync(CameraFixture camera, string user = CameraFixture.User, string password = CameraFixture.Password)
    {
        var vm = OpenMainWindow();
        await Connect(camera, user, password);
        Assert.True(await vm.IsCameraConnected());
        return vm;
    }

    public static async Task Connect(CameraFixture camera, string user, string password)
    {
        if (App.ModelServices.IsCameraConnected)
        {
            await App.ModelServices.DisconnectCam();
        }
        var login = App.ModelServices.Login;
        login.Ip = CameraFixture.Ip;
        login.Uname = user;
        login.Pswd = password;
        login.Cport = camera.ControlPort.ToString();
        await new LoginWindowViewModel().ConnectButtonPressed();
    }
}
