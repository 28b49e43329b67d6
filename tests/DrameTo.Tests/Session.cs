using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DrameTo.ViewModels;
using DrameTo.Views;

namespace DrameTo.Tests;

/// <summary>
/// Brings the program up once, the way App.OnFrameworkInitializationCompleted does, and logs in
/// through the login dialog's view model; the main window's own connection timer then loads the
/// camera's settings.
/// </summary>
public static class Session
{
    private static MainWindowViewModel? main;

    public static MainWindowViewModel Main => main ??= OpenMainWindow();

    /// <summary>
    /// App.OnFrameworkInitializationCompleted makes the main view model before it looks at the
    /// lifetime, which the headless platform does not have; that view model (found among those
    /// listening to CameraServices) gets its main window here.
    /// </summary>
    private static MainWindowViewModel OpenMainWindow()
    {
        var listeners = (Delegate)typeof(ObservableObject).GetField("PropertyChanged", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(App.ModelServices)!;
        var vm = listeners.GetInvocationList().Select(d => d.Target).OfType<MainWindowViewModel>().Single();
        var window = new MainWindow { DataContext = vm };
        App.WindowManager.SetMainWindow(window);
        window.Show();
        return vm;
    }

    private static string LoggedIn => Localization.LocalizationManager.Instance["ViewModel.MainWindowViewModel.Status.LoggedIn"];

    /// <summary>Logs in and waits until every setting is loaded and the tabs are enabled.</summary>
    public static async Task<MainWindowViewModel> LoginAsync(CameraFixture camera, string user = CameraFixture.User, string password = CameraFixture.Password)
    {
        var vm = Main;
        if (App.ModelServices.IsCameraConnected && App.ModelServices.Login.Uname == user && App.ModelServices.Login.Cport == camera.ControlPort.ToString())
        {
            return vm;
        }
        await LogoutAsync();
        App.ModelServices.ClearActionStatus();
        Assert.Empty(await AnsweringDialogs(async () =>
        {
            await Connect(camera, user, password);
            await WaitUntil(() => !vm.IsConnecting && App.ModelServices.ActionStatusText == LoggedIn);
        }));
        return vm;
    }

    public static async Task LogoutAsync()
    {
        if (!App.ModelServices.IsCameraConnected)
        {
            return;
        }
        // A login the program started by itself (after a restart) is let finish first: the
        // connection timer picks a change up within a second.
        await Task.Delay(1500);
        await WaitUntil(() => !Main.IsConnecting);
        App.WindowManager.LoginWindow?.Close();
        await Main.LogoutButtonPressedAsync();
        // The main window's connection timer notices the logout and brings back the login dialog.
        await WaitUntil(() => App.WindowManager.LoginWindow != null && !Main.IsConnecting);
    }

    public static Task Connect(CameraFixture camera, string user, string password)
    {
        _ = Main;
        var login = App.ModelServices.Login;
        login.Ip = CameraFixture.Ip;
        login.Uname = user;
        login.Pswd = password;
        login.Cport = camera.ControlPort.ToString();
        return new LoginWindowViewModel().ConnectButtonPressed();
    }

    public static async Task WaitUntil(Func<bool> condition, int timeoutMs = 60000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for the program.");
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Runs a job, answering each message box it shows with the button whose caption is given (the
    /// box's default when none), and returns the texts the boxes showed.
    /// </summary>
    public static async Task<List<string>> AnsweringDialogs(Func<Task> job, string? button = null)
    {
        var texts = new List<string>();
        var task = job();
        while (!task.IsCompleted)
        {
            var windows = OpenWindows(App.WindowManager.MainView).Concat(OpenWindows(App.WindowManager.LiveView));
            foreach (var box in windows.OfType<MessageBox>().ToList())
            {
                var text = box.FindControl<TextBlock>("Text")?.Text;
                texts.Add(string.IsNullOrEmpty(text) ? box.Title! : text);
                var choice = box.FindControl<StackPanel>("Buttons")!.Children.OfType<Button>().FirstOrDefault(b => Equals(b.Content, button));
                if (choice != null)
                    choice.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                else
                    box.Close();
            }
            await Task.Delay(50);
        }
        await task;
        return texts;
    }

    private static IEnumerable<Window> OpenWindows(Window? owner) =>
        owner == null ? [] : owner.OwnedWindows.SelectMany(w => OpenWindows(w).Prepend(w));
}
