using System.Diagnostics;
using System.Reflection;
using Avalonia.Headless.XUnit;
using DrameTo.Localization;
using DrameTo.Services;

namespace DrameTo.Tests;

[Collection("camera")]
public class UpdateCheckTests
{
    /// <summary>
    /// Starts the update server stand-in (stubs/update-server/start.sh: downloads.example on this
    /// machine, its certificate trusted) with the given arguments, and runs the program's check.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("--version 99.0.0", true)]
    [InlineData("--no-header", false)]
    public async Task ANewerVersionOnTheServerShowsTheUpdateDialog(string serverArgs, bool dialog)
    {
        _ = Session.Main;
        var start = Process.Start("sh", $"{CameraFixture.RepoRoot}/stubs/update-server/start.sh --background {serverArgs}")!;
        await start.WaitForExitAsync();
        Assert.Equal(0, start.ExitCode);
        typeof(UpdateCheckService).GetField("hasChecked", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, false);

        var texts = await Session.AnsweringDialogs(UpdateCheckService.CheckForUpdatesAsync);

        Assert.Equal(dialog ? [LocalizationManager.Instance["Service.UpdateCheckService.UPDATE_AVAILABLE"]] : [], texts);
    }
}
