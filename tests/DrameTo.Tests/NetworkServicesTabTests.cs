// Issue 8 (network services tab) tests, for tests/DrameTo.Tests/NetworkServicesTabTests.cs.
// They use the project's CameraFixture ("camera" collection) and Session helpers.
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BraneTia;
using DrameTo.Localization;
using DrameTo.ViewModels;
using DrameTo.Views;

namespace DrameTo.Tests;

[Collection("camera")]
public class NetworkServicesTabTests(CameraFixture camera)
{
    /// <summary>
    /// Each test logs in and works on the network services tab view model of the main window model
    /// that login returns.
    /// </summary>
    private async Task<NetworkServicesTabViewModel> Tab() => (await Session.LoginAsync(camera)).NetworkServicesTabVm;

    [AvaloniaFact]
    public async Task PortMapping_EditedEntryModeAndFlagReachTheCamera()
    {
        var tab = await Tab();
        // Fetching first fills PortMappingSettings with the camera's current list, which the edits
        // below change.
        Assert.True(await tab.FetchPortMappingSettingsAsync());
        tab.PortMappingSettings.EnableFlag = true;
        tab.SelectedPortMapMode = 2;                        // manual
        var dialog = new ModifyPortMappingItemWindowViewModel(tab.PortMappingSettings.PortMappingList[0]) { OutPort = "40123", IsEnabled = false };
        await dialog.OKButtonPressedAsync();
        Assert.True(await tab.ApplyPortMappingSettingsAsync());

        // These values are read straight from the model rather than from the tab, so they show
        // what the camera stored after the apply.
        var stored = App.ModelServices.Model.GetPortMappingSettings();
        Assert.True(stored.EnableFlag);
        Assert.Equal(2, stored.MapMode);
        Assert.Equal(40123, stored.PortMappingList[0].OutPort);
        Assert.False(stored.PortMappingList[0].Enable);
    }

    [AvaloniaFact]
    public async Task PortMappingDialog_AnErrorOnOkIsShownAndTheDialogStaysOpen()
    {
        var tab = await Tab();
        Assert.True(await tab.FetchPortMappingSettingsAsync());
        var row = tab.PortMappingSettings.PortMappingList[0];
        // The second fetch replaces the list, so row now refers to an entry that is no longer in
        // the tab's list.
        Assert.True(await tab.FetchPortMappingSettingsAsync());     // the list is read again: the row is no longer in it
        var dialog = new ModifyPortMappingItemWindowViewModel(row) { OutPort = "40125" };
        var closed = false;
        dialog.OnRequestClose += (_, _) => closed = true;

        // Pressing OK on that stale row must show exactly one error dialog and must not raise
        // OnRequestClose.
        Assert.Single(await Session.AnsweringDialogs(() => dialog.OKButtonPressedAsync()));
        Assert.False(closed);
    }

    [AvaloniaFact]
    public async Task PortMappingDialog_RefusesEmptyAndNonNumericPort()
    {
        var tab = await Tab();
        Assert.True(await tab.FetchPortMappingSettingsAsync());
        // Index 1 needs at least two mapping rows in the camera's list. "8o8o" holds letters, so
        // it is refused like the empty string.
        var dialog = new ModifyPortMappingItemWindowViewModel(tab.PortMappingSettings.PortMappingList[1]);
        Assert.False(dialog.HasErrors);
        dialog.OutPort = "";
        Assert.NotEmpty(dialog.GetErrors(nameof(dialog.OutPort)));
        dialog.OutPort = "8o8o";
        Assert.NotEmpty(dialog.GetErrors(nameof(dialog.OutPort)));
        dialog.OutPort = "8080";
        Assert.False(dialog.HasErrors);
    }

    [AvaloniaFact]
    public async Task IpFilter_RuleAddedModifiedAndDeletedInTheWhiteListShown()
    {
        var tab = await Tab();
        // The filter list options are plain English strings, and selecting "White List" makes
        // IpFilterItems show the white list.
        Assert.Equal(["Black List", "White List"], tab.FilterListOptions);
        tab.SelectedFilterList = "White List";
        Assert.True(await tab.FetchIpFilterSettingsAsync());
        var before = tab.IpFilterItems.Count;

        await new IpFilterRuleWindowViewModel(tab.IpFilterSettings) { StartIp = "192.168.1.10", EndIp = "192.168.1.20", Desc = "office" }.ApplyButtonPressedAsync();
        var rule = tab.IpFilterItems.Last();                // the list the screen shows
        // A dialog built with an existing rule edits that rule. Only EndIp changes here, so the
        // start address and the description must survive, as the tuple check below confirms.
        await new IpFilterRuleWindowViewModel(tab.IpFilterSettings, rule) { EndIp = "192.168.1.30" }.ApplyButtonPressedAsync();

        var item = App.ModelServices.Model.GetIpFilterSettings().White_List.Last();
        Assert.Equal(("192.168.1.10", "192.168.1.30", "office"), (item.Begin, item.End, item.Description));

        // Answering Yes accepts the delete confirmation. The rule count must then return to its
        // starting value both in the camera and on screen.
        var asked = await Session.AnsweringDialogs(() => tab.DeleteIpFilterRuleButtonPressed(tab.IpFilterItems.Last()), LocalizationManager.Instance["Common.Button.Yes"]);
        Assert.Single(asked);                               // the confirmation
        Assert.Equal(before, App.ModelServices.Model.GetIpFilterSettings().White_List.Count);
        Assert.Equal(before, tab.IpFilterItems.Count);
    }

    [AvaloniaFact]
    public async Task IpFilter_ARuleTheCameraRefusesIsReportedAndAddedOnlyOnceWhenCorrected()
    {
        var tab = await Tab();
        tab.SelectedFilterList = "Black List";
        Assert.True(await tab.FetchIpFilterSettingsAsync());
        var before = tab.IpFilterSettings.Black_List.Count;
        // Each refused apply must show one error. After the start address is corrected, the black
        // list must grow by exactly one, so the refused attempts left no entry behind.
        var dialog = new IpFilterRuleWindowViewModel(tab.IpFilterSettings) { StartIp = "010.0.0.1", EndIp = "10.0.0.9" };   // the camera takes no leading zero

        Assert.Single(await Session.AnsweringDialogs(() => dialog.ApplyButtonPressedAsync()));
        Assert.Single(await Session.AnsweringDialogs(() => dialog.ApplyButtonPressedAsync()));
        dialog.StartIp = "10.0.0.1";
        Assert.Empty(await Session.AnsweringDialogs(() => dialog.ApplyButtonPressedAsync()));

        var stored = App.ModelServices.Model.GetIpFilterSettings();
        Assert.Equal(before + 1, stored.Black_List.Count);
        Assert.Equal(("10.0.0.1", "10.0.0.9"), (stored.Black_List.Last().Begin, stored.Black_List.Last().End));
        // This removes the added rule so later tests see the black list as it was.
        stored.Black_List.Remove(stored.Black_List.Last());
        App.ModelServices.Model.SetIpFilterSettings(stored);
    }

    [AvaloniaFact]
    public async Task IpFilter_ADeleteTheCameraRefusesShowsTheRuleAgain()
    {
        var tab = await Tab();
        tab.SelectedFilterList = "Black List";
        var settings = App.ModelServices.Model.GetIpFilterSettings();
        // Two rules are added through the model so the test knows the last two rows of the list.
        settings.Black_List.Add(new IpFilterSettings.IpFilterItem { Begin = "10.1.0.1", End = "10.1.0.9" });
        settings.Black_List.Add(new IpFilterSettings.IpFilterItem { Begin = "10.2.0.1", End = "10.2.0.9" });
        App.ModelServices.Model.SetIpFilterSettings(settings);
        Assert.True(await tab.FetchIpFilterSettingsAsync());

        // An edit the camera refuses, and then a delete that sends it again.
        await Session.AnsweringDialogs(() => new IpFilterRuleWindowViewModel(tab.IpFilterSettings, tab.IpFilterItems[^2]) { StartIp = "010.1.0.1" }.ApplyButtonPressedAsync());
        await Session.AnsweringDialogs(() => tab.DeleteIpFilterRuleButtonPressed(tab.IpFilterItems[^1]), LocalizationManager.Instance["Common.Button.Yes"]);

        // After the refused delete, the status bar reports the failed apply, and the screen must
        // list both rules again with their stored start addresses, not the refused edit.
        Assert.Equal(LocalizationManager.Instance["ViewModel.NetworkServicesTabViewModel.Status.IpFilterSettingsApplyFailed"], App.ModelServices.ActionStatusText);
        Assert.Equal(["10.1.0.1", "10.2.0.1"], tab.IpFilterItems.TakeLast(2).Select(i => i.Begin));
        // settings still holds the two added rules at its end, so removing its last two entries
        // restores the camera's list.
        settings.Black_List.RemoveAt(settings.Black_List.Count - 1);
        settings.Black_List.RemoveAt(settings.Black_List.Count - 1);
        App.ModelServices.Model.SetIpFilterSettings(settings);
    }

    [AvaloniaFact]
    public async Task IpFilterRuleDialog_RefusesInvalidIPv4()
    {
        var tab = await Tab();
        Assert.True(await tab.FetchIpFilterSettingsAsync());
        // The octet 300 is above 255, so only StartIp has an error; EndIp is checked on its own
        // and stays valid.
        var dialog = new IpFilterRuleWindowViewModel(tab.IpFilterSettings) { StartIp = "192.168.1.300", EndIp = "10.0.0.1" };
        Assert.NotEmpty(dialog.GetErrors(nameof(dialog.StartIp)));
        Assert.Empty(dialog.GetErrors(nameof(dialog.EndIp)));
        dialog.StartIp = "10.0.0.0";
        Assert.False(dialog.HasErrors);
    }

    [AvaloniaFact]
    public async Task Ddns_ActiveEntryAndProviderRoundTrip()
    {
        var tab = await Tab();
        Assert.True(await tab.FetchDdnsSettingsAsync());
        Assert.Equal(3, tab.DdnsSettings.DdnsProvider.ProviderList.Count);   // from sdks_dev_get_ddns_provider
        // SelectedDdnsProviderIndex counts from 0 while the stored Provider read back is 3, so
        // index 2 here selects provider number 3.
        tab.SelectedDdnsProviderIndex = 2;
        var active = tab.DdnsSettings.ActiveDdns;
        (active.Enable, active.DomainName, active.Accounts, active.Password) = (true, "cam.example", "user1", "S3cret~pw");
        Assert.True(await tab.ApplyDdnsSettingsAsync());

        Assert.True(await tab.FetchDdnsSettingsAsync());
        active = tab.DdnsSettings.ActiveDdns;
        Assert.Equal((true, 3, "cam.example", "user1", "S3cret~pw"), (active.Enable, active.Provider, active.DomainName, active.Accounts, active.Password));
        Assert.Equal(2, tab.SelectedDdnsProviderIndex);
    }

    // Optional: the tab's layout is built in code (NetworkServicesTab.2/.3); its row buttons must
    // reach the tab's commands and follow the mode switch through the "#Name" bindings.
    [AvaloniaFact]
    public async Task View_PortMappingEditButtonBoundToTheTab()
    {
        var tab = await Tab();
        var view = new NetworkServicesTab { DataContext = tab };
        // The window is given a large size so the list's rows and columns are laid out.
        var window = new Window { Content = view, Width = 1200, Height = 900 };
        window.Show();
        Assert.True(await tab.FetchPortMappingSettingsAsync());
        tab.PortMappingSettings.EnableFlag = true;
        tab.SelectedPortMapMode = 2;
        // RunJobs runs the queued dispatcher work so the bindings follow the mode change before
        // the layout pass.
        Dispatcher.UIThread.RunJobs();
        window.UpdateLayout();
        // the first row's button (headless fonts can leave later rows' last column unrealized)
        var edit = view.GetVisualDescendants().OfType<Button>().First(b => b.CommandParameter is PortMappingSettings.PortMappingItem);
        Assert.Same(tab.ModifyPortMappingButtonPressedCommand, edit.Command);
        Assert.True(edit.IsEffectivelyVisible);
        // After switching to auto mode and running the dispatcher again, the same button must no
        // longer be visible.
        tab.SelectedPortMapMode = 1;                        // auto: no editing
        Dispatcher.UIThread.RunJobs();
        Assert.False(edit.IsEffectivelyVisible);
        window.Close();
    }
}
