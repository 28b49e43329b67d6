/*
 * Checks whether a newer installer is published and, if so, offers it to the user. A HEAD request
 * to the download address supplies the remote version in a response header. That version and the
 * running assembly's version are both reduced to major.minor.build before comparing. Only a
 * strictly higher remote version opens a message box with the link, owned by the main view or else
 * the login window. Any failure along the way is logged as a warning and swallowed, so callers
 * never receive an exception.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Controls;
using DrameTo.Localization;
using DrameTo.Views;
using NLog;

namespace DrameTo.Services;

internal static class UpdateCheckService
{
    private const string DownloadUrl = "https://downloads.example/software/camera-app/camera-app-setup-latest.exe";

    private static readonly HttpClient HttpClient = new();
    private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    private static bool hasChecked = false;

    public static async Task CheckForUpdatesAsync()
    {
        if (hasChecked)
        {
            return;
        }

        // The flag is set before any network work, so a failed check is not retried later in the
        // same run.
        hasChecked = true;

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Head, DownloadUrl);
            // HEAD fetches headers only; a non-success status throws here and ends up as a logged
            // warning in the catch below.
            using var response = await HttpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();

            var remoteVersionText = TryGetHeaderValue(response, "x-goog-meta-version");
            if (string.IsNullOrWhiteSpace(remoteVersionText))
            {
                Log.Warn("Update check skipped: missing versions metadata.");
                return;
            }

            // The value returned here is already normalized, so only the remote version needs
            // normalizing below.
            if (!TryGetCurrentVersion(out var currentVersion))
            {
                Log.Warn("Update check skipped: invalid version format.");
                return;
            }

            if (!Version.TryParse(remoteVersionText, out var remoteVersion))
            {
                Log.Warn("Update check skipped: invalid version format.");
                return;
            }

            // Both versions are compared as major.minor.build: "1.2.3.4" and "1.2" equal the
            // normalized 1.2.3 and 1.2.0.
            if (NormalizeVersion(remoteVersion) <= currentVersion)
            {
                return;
            }

            // If neither window exists, the throw is caught below and only logged.
            var ownerWindow = (Window?)App.WindowManager.MainView ?? App.WindowManager.LoginWindow
                              ?? throw new InvalidOperationException("No window available for update prompt.");

            // The current version is shown normalized, while the remote one is shown with every
            // component it was published with, such as 1.2.3.4.
            await Views.MessageBox.ShowWithLink(
                ownerWindow,
                L("Service.UpdateCheckService.UPDATE_AVAILABLE"),
                L("Service.UpdateCheckService.A_NEW_VERSION_IS_AVAILABLE"),
                FormatDisplayVersion(currentVersion),
                remoteVersion.ToString(),
                DownloadUrl,
                Views.MessageBox.MessageBoxButtons.Ok);
        }
        catch (Exception ex)
        {
            Log.Warn(ex, "Update check failed.");
        }
    }
    
    /// <summary>
    /// Prefers the informational version and falls back to the assembly version when that attribute
    /// is missing or not a plain dotted number, such as one with a suffix.
    /// </summary>
    private static bool TryGetCurrentVersion(out Version currentVersion)
    {
        var assembly = Assembly.GetExecutingAssembly();
        var informationalVersion = assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(informationalVersion)
            && Version.TryParse(informationalVersion, out var parsedVersion))
        {
            currentVersion = NormalizeVersion(parsedVersion);
            return true;
        }

        currentVersion = assembly.GetName().Version;
        if (currentVersion is null)
        {
            return false;
        }

        currentVersion = NormalizeVersion(currentVersion);
        return true;
    }

    private static Version NormalizeVersion(Version version)
    {
        // Build is -1 when only major.minor were given, so 1.2 becomes 1.2.0; the revision is
        // always dropped.
        var build = version.Build >= 0 ? version.Build : 0;
        return new Version(version.Major, version.Minor, build);
    }

    private static string FormatDisplayVersion(Version version)
    {
        return NormalizeVersion(version).ToString();
    }

    private static string? TryGetHeaderValue(HttpResponseMessage response, string headerName)
    {
        // Custom headers may sit on the response or on its content, so both are searched; the
        // result is null when neither has the header.
        if (response.Headers.TryGetValues(headerName, out var values))
        {
            return values.FirstOrDefault();
        }

        if (response.Content.Headers.TryGetValues(headerName, out values))
        {
            return values.FirstOrDefault();
        }

        return null;
    }

    private static string L(string key)
    {
        return LocalizationManager.Instance[key];
    }
}
