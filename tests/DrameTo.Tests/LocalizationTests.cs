/*
 * Tests the app's localization: a language choice changes LocalizationManager's strings and comes
 * back at the next start, a culture change refreshes live view models without keeping dropped ones
 * alive, and every resource key found in source and markup exists in both the invariant and the
 * Japanese resources. The two AvaloniaFact tests change the process-wide culture and put it back
 * before they end, so later tests in the shared "camera" collection see the culture they started
 * with.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Avalonia.Headless.XUnit;
using DrameTo.Localization;

namespace DrameTo.Tests;

[Collection("camera")]
public class LocalizationTests
{
    [AvaloniaFact]
    public void SwitchingTheLanguageChangesTheTextAndIsRestoredAtTheNextStart()
    {
        // Pointing XDG_CONFIG_HOME at a new temporary directory keeps the language this test saves
        // apart from any existing configuration, and the new MainWindowViewModel below reads it
        // back from there.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("config").FullName);
        var vm = Session.Main;
        var english = vm.LanguageOptions.Single(o => o.Code == "en-US");
        // English is selected first so that refresh holds the English text, which the Japanese
        // text must then differ from.
        vm.SelectedLanguage = english;
        var refresh = LocalizationManager.Instance["Common.Button.Refresh"];

        vm.SelectedLanguage = vm.LanguageOptions.Single(o => o.Code == "ja-JP");
        try
        {
            Assert.NotEqual(refresh, LocalizationManager.Instance["Common.Button.Refresh"]);
            // Switching the manager back to English by hand means the checks below pass only if
            // the new MainWindowViewModel itself restores ja-JP from the saved choice.
            LocalizationManager.Instance.ChangeCulture(CultureInfo.GetCultureInfo("en-US"));

            var restarted = new ViewModels.MainWindowViewModel();

            Assert.Equal("ja-JP", restarted.SelectedLanguage?.Code);
            Assert.Equal("ja-JP", LocalizationManager.Instance.CurrentCulture.Name);
        }
        finally
        {
            // This puts English back for the other tests in the collection, even when an assertion
            // fails.
            vm.SelectedLanguage = english;
        }
    }

    [AvaloniaFact]
    public void AViewModelNoLongerUsedIsCollectedWhileALiveOneFollowsTheLanguage()
    {
        // Dropped is marked NoInlining, so the view models are created in a frame that has already
        // returned and no local variable here keeps them alive; the collect, the wait for
        // finalizers and the second collect then free anything else that still refers to them.
        var dropped = Dropped();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        Assert.DoesNotContain(dropped, w => w.IsAlive);

        var kept = new ViewModels.IpFilterRuleWindowViewModel();
        int refreshed = 0;
        // An empty property name tells the view model that all its properties changed, which is
        // how a culture change is counted.
        kept.PropertyChanged += (_, e) => refreshed += e.PropertyName == string.Empty ? 1 : 0;
        var culture = LocalizationManager.Instance.CurrentCulture;
        // Going to the other culture and back, for example ja-JP to en-US and then back to ja-JP,
        // raises the refresh and still leaves the culture as it was.
        LocalizationManager.Instance.ChangeCulture(CultureInfo.GetCultureInfo(culture.Name == "ja-JP" ? "en-US" : "ja-JP"));
        LocalizationManager.Instance.ChangeCulture(culture);
        Assert.NotEqual(0, refreshed);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference[] Dropped() => [new(new ViewModels.IpFilterRuleWindowViewModel()), new(new ViewModels.AddUserWindowViewModel())];

    [Fact]
    public void EveryKeyTheCodeAndMarkupUseIsInBothLanguages()
    {
        // Resource property names (ErrorMessageResourceName) stand for keys with '_' in place of '.'.
        var patterns = new[]
        {
            @"\{\w+:Localize\s+(?:Key=)?'?(\w+\.[\w.]+)'?\}",
            @"""((?:View|ViewModel|Converter|Common|Validation|Model|Service)\.[\w.]*\w)""",
            @"(?:\bL|Instance)\s*[\[(]\s*""([^""]+)""",
            @"ErrorMessageResourceName\s*=\s*(?:""(?<p>\w+)""|nameof\((?:[\w.]*\.)?(?<p>\w+)\))",
        };
        var sources = Directory.EnumerateFiles(Path.Combine(CameraFixture.RepoRoot, "002_DrameTo/src"), "*.*", SearchOption.AllDirectories)
            .Where(f => f.EndsWith(".cs") || f.EndsWith(".axaml"));
        // Only the ErrorMessageResourceName pattern has the named group p, and its '_' become '.',
        // so a property named A_B_C counts as the key A.B.C.
        var keys = sources.SelectMany(f => patterns.SelectMany(p => Regex.Matches(File.ReadAllText(f), p)))
            .Select(m => m.Groups["p"].Success ? m.Groups["p"].Value.Replace('_', '.') : m.Groups[1].Value)
            .ToHashSet();
        var manager = DrameTo.Resources.Resources.ResourceManager;

        foreach (var culture in new[] { CultureInfo.InvariantCulture, CultureInfo.GetCultureInfo("ja-JP") })
        {
            // With tryParents set to false, a key missing from ja-JP is not filled in from the
            // invariant resources, so each culture is checked on its own.
            var set = manager.GetResourceSet(culture, true, false)!;
            Assert.Empty(keys.Where(k => set.GetString(k) == null));
        }
        // This lower bound fails the test if the patterns stop matching, since an empty key set
        // would pass both checks above.
        Assert.True(keys.Count > 500);
    }
}
