/*
 * Drives a tab for three groups of network settings: port mapping, IP filter and DDNS. Each group
 * has a fetch method that reads settings through App.ModelServices.Model on a worker thread and
 * stores them in an observable property. Each group also has an apply path that sends settings
 * back and counts a return of 0 as success. The button handlers switch on the main window's busy
 * state and NetworkServiceButtonsEnabled, and after a failed apply they re-fetch so the view shows
 * the stored values rather than the edits that were refused. ImportNetworkServiceSettings applies
 * all three groups in order and then reloads them.
 */
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using NLog;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BraneTia;
using BeldaVo;
using DrameTo.Views;
using System.Linq;

namespace DrameTo.ViewModels
{
    public partial class NetworkServicesTabViewModel : ViewModelBase
    {
        /// <summary>
        /// Cleared by every button handler while its work runs and set back in its finally block,
        /// so the tab's buttons stay re-enabled even when the work throws.
        /// </summary>
        [ObservableProperty]
        private bool networkServiceButtonsEnabled = true;

        private NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        [ObservableProperty]
        private PortMappingSettings portMappingSettings;

        /// <summary>
        /// Replacing the whole object, as each fetch does, also raises a change for IpFilterItems
        /// so the grid rebinds; removing rules from its lists in place raises nothing.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IpFilterItems))]
        private IpFilterSettings ipFilterSettings;

        /// <summary>
        /// Compared by exact text with "White List" in OnSelectedFilterListChanged; any other value
        /// selects the black list.
        /// </summary>
        [ObservableProperty]
        private string selectedFilterList = "Black List";
        /// <summary>
        /// Builds a new collection on every read by copying the selected list, so edits to the
        /// returned collection never reach IpFilterSettings.
        /// </summary>
        public ObservableCollection<IpFilterSettings.IpFilterItem> IpFilterItems => GetIpFilterItems();
        /// <summary>
        /// Mode 1 gives the auto header; every other mode value gives the manual header.
        /// </summary>
        public string PortMapTableHeader => (SelectedPortMapMode == 1) ? "Auto Port Mapping" : "Manual Port Mapping";

        /// <summary>
        /// Filled from PortMappingSettings.MapMode on fetch and written back into it just before an
        /// apply.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PortMapTableHeader))]
        private int selectedPortMapMode = 1;

        /// <summary>
        /// Chooses the title, the items shown, and the list that a delete removes a rule from, so
        /// the three always refer to the same list.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(TableTitle))]
        [NotifyPropertyChangedFor(nameof(IpFilterItems))]
        private bool isWhiteListRuleType = false;

        [ObservableProperty]
        private DDNSSettings ddnsSettings;

        /// <summary>
        /// Zero-based, while ActiveDdns.Provider is one-based: a fetched Provider of 3 selects
        /// index 2, and an apply with index 2 sends 3.
        /// </summary>
        [ObservableProperty]
        private int selectedDdnsProviderIndex;

        public string TableTitle => (IsWhiteListRuleType == true) ? "White List IP Filter Rules" : "Black List IP Filter Rules";
        /// <summary>
        /// Built anew on each read; its strings must match the text compared in
        /// OnSelectedFilterListChanged.
        /// </summary>
        public ObservableCollection<string> FilterListOptions => new ObservableCollection<string> { "Black List", "White List" };

        /// <summary>
        /// Raises a change under the name "IpFilterDataGrid", not under IpFilterItems; callers use
        /// it after IP filter rules change.
        /// </summary>
        public void UpdateIpFilterGrid()
        {
            OnPropertyChanged("IpFilterDataGrid");
        }

        //
        // Port Mapping menu buttons
        //
        public async Task<bool> FetchPortMappingSettingsAsync()
        {
            log.Info("Fetching Port Mapping settings from camera....");
            bool success = false;
            // Resolved before the await so error dialogs have an owner even though no button is
            // passed.
            Window? parent = ResolveParentWindow(null);
            try
            {
                // Task.Run keeps the blocking model call off the UI thread; the assignments after
                // the await update bound properties.
                PortMappingSettings fetchedSettings = await Task.Run(() => App.ModelServices.Model.GetPortMappingSettings());
                PortMappingSettings = fetchedSettings;
                // Keeps the mode selector and table header in step with what was just read,
                // discarding any unapplied mode choice.
                SelectedPortMapMode = (PortMappingSettings.MapMode);
                success = true;
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent);
            }
            catch (DalsanixException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent);
            }

            return success;
        }

        [RelayCommand]
        public async Task RefreshPortMappingSettingsButtonPressedAsync(Button btn)
        {
            try
            {
                SetMainWindowBusy(true);
                NetworkServiceButtonsEnabled = false;

                if (await FetchPortMappingSettingsAsync())
                {
                    UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.PortMappingSettingsFetched");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                NetworkServiceButtonsEnabled = true;
                SetMainWindowBusy(false);
            }
        }

        /// <summary>
        /// Returns false without sending anything when no settings have been fetched yet. Errors
        /// are logged but not shown, and they come back as false, so the caller's failure path sets
        /// the status and re-fetches.
        /// </summary>
        public async Task<bool> ApplyPortMappingSettingsAsync()
        {
            bool success = false;

            if (PortMappingSettings == null)
            {
                return success;
            }

            try
            {
                // The selected mode lives outside the settings object, so it must be copied in
                // before the object is sent.
                PortMappingSettings.MapMode = SelectedPortMapMode;
                // The model reports success with 0; any other value counts as failure.
                success = await Task.Run(() => App.ModelServices.Model.ApplyPortMappingSettings(PortMappingSettings) == 0);
            }
            catch (UserInputException ex)
            {
                log.Error(ex.Message);
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
            }
            catch (DalsanixException ex)
            {
                log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            return success;
        }

        [RelayCommand]
        public async Task ApplyPortMappingSettingsButtonPressedAsync(Button? btn = null)
        {
            Window? msgBoxParent = ResolveParentWindow(btn);
            bool settingsApplied = false;
            try
            {
                SetMainWindowBusy(true);
                NetworkServiceButtonsEnabled = false;

                // The apply runs only when UserInputValidated returns true; otherwise
                // settingsApplied stays false and the finally block treats it as a failure.
                if (UserInputValidated())
                {
                    settingsApplied = await ApplyPortMappingSettingsAsync();

                    if (settingsApplied)
                    {
                        UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.PortMappingSettingsApplied");
                    }
                }
            }
            catch (UserInputException) { }
            catch (FailedToCommunicateException ex)
            {
                await ShowErrorAsync(ex, msgBoxParent, "Network Error");
            }
            catch (DalsanixException ex)
            {
                await ShowErrorAsync(ex, msgBoxParent);
            }
            catch (Exception ex)
            {
                await ShowErrorAsync(ex, msgBoxParent, "Error");
            }
            finally
            {
                // Any path that did not apply, including skipped validation or a missing settings
                // object, sets the failed status and reloads, which replaces the user's edits with
                // the fetched values.
                if (!settingsApplied)
                {
                    UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.PortMappingSettingsApplyFailed");
                    await FetchPortMappingSettingsAsync();
                }
                NetworkServiceButtonsEnabled = true;
                SetMainWindowBusy(false);
            }

        }

        [RelayCommand]
        public void ModifyPortMappingButtonPressed(PortMappingSettings.PortMappingItem item)
        {
            if (item == null)
                return;

            App.WindowManager.OpenModifyPortMapItemWindow(item);
        }


        //
        // IP Filter menu buttons
        //
        [RelayCommand]
        public async Task RefreshIpFilterSettingsButtonPressedAsync(Button btn)
        {
            try
            {
                SetMainWindowBusy(true);
                NetworkServiceButtonsEnabled = false;

                if (await FetchIpFilterSettingsAsync())
                {
                    UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.IpFilterSettingsFetched");
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                NetworkServiceButtonsEnabled = true;
                SetMainWindowBusy(false);
            }
        }

        [RelayCommand]
        public async Task ApplyIpFilterSettingsButtonPressedAsync(Button btn)
        {
            bool settingsApplied = false;
            Window? parent = ResolveParentWindow(btn);
            try
            {

                SetMainWindowBusy(true);
                NetworkServiceButtonsEnabled = false;

                settingsApplied = await Task.Run(() => App.ModelServices.Model.SetIpFilterSettings(IpFilterSettings) == 0);

                if (settingsApplied)
                {
                    // Re-fetching replaces the object with the stored copy, which raises the
                    // IpFilterItems change; the grid notification follows.
                    await FetchIpFilterSettingsAsync();
                    UpdateIpFilterGrid();

                    // L gives the localized text for the same key used by the status, so the log
                    // matches what the user sees.
                    string logMsg = L("ViewModel.NetworkServicesTabViewModel.Status.IpFilterSettingsApplied");
                    UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.IpFilterSettingsApplied");
                    log.Info(logMsg);
                }
            }
            catch (UserInputException ex)
            {
                await ShowErrorAsync(ex, parent);
            }
            catch (Exception ex)
            {
                await ShowErrorAsync(ex, parent, "Apply IP Filter Error");
            }
            finally
            {
                // A failed send reloads the lists so rules added or edited locally but refused are
                // not left on screen.
                if (!settingsApplied)
                {
                    UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.IpFilterSettingsApplyFailed");
                    await FetchIpFilterSettingsAsync();
                }

                NetworkServiceButtonsEnabled = true;
                SetMainWindowBusy(false);
            }
        }

        /// <summary>
        /// Assigning IpFilterSettings here is what refreshes IpFilterItems for the grid.
        /// </summary>
        public async Task<bool> FetchIpFilterSettingsAsync()
        {
            log.Info("Fetching IP Filter settings from camera....");
            bool success = false;
            Window? parent = ResolveParentWindow(null);
            try
            {
                IpFilterSettings fetchedSettings = await Task.Run(() => App.ModelServices.Model.GetIpFilterSettings());
                IpFilterSettings = fetchedSettings;
                success = true;
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent);
            }
            catch (DalsanixException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent);
            }

            return success;
        }

        /// <summary>
        /// Generated change hook; by the time it runs, SelectedFilterList already equals value.
        /// </summary>
        partial void OnSelectedFilterListChanged(string value)
        {
            this.IsWhiteListRuleType = (SelectedFilterList == "White List");
        }

        [RelayCommand]
        public void ModifyIpFilterRuleButtonPressed(IpFilterSettings.IpFilterItem item)
        {
            if (IpFilterSettings == null || item == null)
                return;

            App.WindowManager.OpenModifyIpFilterRuleWindow(IpFilterSettings, item);
        }

        [RelayCommand]
        public void AddNewIpFilterRuleButtonPressed()
        {
            if (IpFilterSettings == null)
                return;

            App.WindowManager.OpenNewIpFilterRuleWindow(IpFilterSettings);
        }

        [RelayCommand]
        public async Task DeleteIpFilterRuleButtonPressed(IpFilterSettings.IpFilterItem item)
        {
            Window? msgBoxParentWindow;
            string listName;
            if (IpFilterSettings == null || item == null)
                return;

            // The main view owns the confirmation and error dialogs, whether or not a button was
            // used.
            msgBoxParentWindow = App.WindowManager.MainView;
            listName = IsWhiteListRuleType ? "White List" : "Black List";
            string dialogMsg = $"Are you sure you want to delete the {listName} rule: [{item.Begin} - {item.End}] ?";

            if (await DrameTo.Views.MessageBox.Show(msgBoxParentWindow, dialogMsg,
                "Delete User Confirmation", DrameTo.Views.MessageBox.MessageBoxButtons.YesNo) == DrameTo.Views.MessageBox.MessageBoxResult.Yes)
            {
                try
                {
                    // IndexOf finds the item in the list that is shown; if it is absent, IndexOf
                    // gives -1 and RemoveAt throws ArgumentOutOfRangeException, which the general
                    // catch logs and shows.
                    int ipFilterArrayIndex = -1;
                    if (this.IsWhiteListRuleType)
                    {
                        ipFilterArrayIndex = IpFilterSettings.White_List.IndexOf(item);
                        IpFilterSettings.White_List.RemoveAt(ipFilterArrayIndex);
                    }
                    else
                    {
                        ipFilterArrayIndex = IpFilterSettings.Black_List.IndexOf(item);
                        IpFilterSettings.Black_List.RemoveAt(ipFilterArrayIndex);
                    }

                    if (await Task.Run(() => App.ModelServices.Model.SetIpFilterSettings(IpFilterSettings) == 0))
                    {
                        // The fetch replaces the locally edited object with the stored one before
                        // the status and log report the deletion.
                        await FetchIpFilterSettingsAsync();

                        // The format text takes the list name as its only argument, for example
                        // "Black List".
                        string logMsg = string.Format(CultureInfo.CurrentUICulture, L("ViewModel.NetworkServicesTabViewModel.Status.IpFilterRuleDeletedFormat"), listName);
                        UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.IpFilterRuleDeletedFormat", listName);
                        log.Info($"{logMsg}: [{item.Begin} - {item.End}]");
                        // The grid notification goes through the main window's view model to its
                        // NetworkServicesTabVm; the cast assumes the main view's DataContext is a
                        // MainWindowViewModel.
                        MainWindowViewModel mainViewModel = (MainWindowViewModel)App.WindowManager.MainView.DataContext;
                        mainViewModel.NetworkServicesTabVm.UpdateIpFilterGrid();
                    }
                    else
                    {
                        // A refused delete reads the camera's list back, as a failed apply does,
                        // so the rule removed locally is shown and kept again.
                        UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.IpFilterSettingsApplyFailed");
                        await FetchIpFilterSettingsAsync();
                    }
                }
                catch (FailedToCommunicateException ex)
                {
                    log.Error(ex.Message);
                    await ShowErrorAsync(ex, msgBoxParentWindow);
                }
                catch (DalsanixException ex)
                {
                    log.Error(ex.Message);
                    await ShowErrorAsync(ex, msgBoxParentWindow);
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    await ShowErrorAsync(ex, msgBoxParentWindow);
                }
            }
            
        }

        //
        // DDNS menu buttons
        //
        public async Task<bool> FetchDdnsSettingsAsync()
        {
            log.Info("Fetching DDNS settings from camera....");
            bool success = false;
            Window? parent = ResolveParentWindow(null);
            try
            {
                DDNSSettings fetchedSettings = await Task.Run(() => App.ModelServices.Model.GetDdnsSettings());
                DdnsSettings = fetchedSettings;
                // Converts the one-based provider to a selector index: Provider 1 gives index 0.
                SelectedDdnsProviderIndex = DdnsSettings.ActiveDdns.Provider - 1;
                success = true;
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent);
            }
            catch (DalsanixException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent);
            }

            return success;
        }

        [RelayCommand]
        public async Task RefreshDdnsSettingsButtonPressedAsync(Button btn)
        {
            try
            {
                SetMainWindowBusy(true);
                NetworkServiceButtonsEnabled = false;

                if (await FetchDdnsSettingsAsync())
                {
                    UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.DdnsSettingsFetched");
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                NetworkServiceButtonsEnabled = true;
                SetMainWindowBusy(false);
            }
        }

        /// <summary>
        /// Only ActiveDdns is sent; the rest of DdnsSettings stays as fetched. A missing settings
        /// object returns false without a call.
        /// </summary>
        public async Task<bool> ApplyDdnsSettingsAsync()
        {
            bool success = false;

            if (DdnsSettings == null)
            {
                return success;
            }

            try
            {
                // Turns the selector index back into the one-based provider before sending.
                DdnsSettings.ActiveDdns.Provider = SelectedDdnsProviderIndex + 1;
                success = await Task.Run(() => App.ModelServices.Model.SetDdnsSettings(DdnsSettings.ActiveDdns) == 0);
            }
            catch (UserInputException ex)
            {
                log.Error(ex.Message);
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
            }
            catch (DalsanixException ex)
            {
                log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }

            return success;
        }

        [RelayCommand]
        public async Task ApplyDdnsSettingsButtonPressedAsync(Button btn)
        {
            bool settingsApplied = false;
            Window? parent = ResolveParentWindow(btn);
            try
            {
                SetMainWindowBusy(true);
                NetworkServiceButtonsEnabled = false;
                // Apply errors come back as false rather than as exceptions, so the finally block
                // handles most failures.
                settingsApplied = await ApplyDdnsSettingsAsync();

                if (settingsApplied)
                {
                    // Reloads after success so the selector reflects the stored provider.
                    await FetchDdnsSettingsAsync();
                    UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.DdnsSettingsApplied");
                }
            }
            catch (UserInputException ex)
            {
                await ShowErrorAsync(ex, parent);
            }
            catch (Exception ex)
            {
                await ShowErrorAsync(ex, parent, "Apply DDNS Error");
            }
            finally
            {
                if (!settingsApplied)
                {
                    UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.DdnsSettingsApplyFailed");
                    await FetchDdnsSettingsAsync();
                }

                NetworkServiceButtonsEnabled = true;
                SetMainWindowBusy(false);
            }
        }

        public async Task<bool> ImportNetworkServiceSettings(PortMappingSettings portMapSettings, IpFilterSettings ipFilterSettings, DDNSSettings ddnsSettings)
        {
            bool success = false;

            try
            {
                if (portMapSettings == null || ipFilterSettings == null || ddnsSettings == null)
                {
                    return false;
                }

                log.Info("Importing Network Service settings...");
                success = await Task.Run(() => App.ModelServices.Model.ApplyPortMappingSettings(portMapSettings) == 0);

                // Each later send runs only if every earlier one returned 0, so a refused port
                // mapping leaves the IP filter and DDNS unsent.
                if (success == true)
                {
                    success = await Task.Run(() => App.ModelServices.Model.SetIpFilterSettings(ipFilterSettings) == 0);
                }

                if (success == true)
                {
                    success = await (Task.Run(() => App.ModelServices.Model.SetDdnsSettings(ddnsSettings.ActiveDdns) == 0));
                }

                // Reloading runs whether or not the sends succeeded, so the tab shows the stored
                // state after a partial import.
                bool portMapReloaded = await FetchPortMappingSettingsAsync();

                if (portMapReloaded)
                {
                    portMapReloaded = await FetchIpFilterSettingsAsync();
                }

                // From here on, the flag holds whether all three reloads succeeded; each fetch
                // runs only if the ones before it succeeded, and a failing fetch shows its own
                // dialog.
                bool ipFilterReloaded = portMapReloaded;

                if (ipFilterReloaded)
                {
                    ipFilterReloaded = await FetchDdnsSettingsAsync();
                }

                // The imported status needs both all sends and all reloads to succeed, but the
                // return value reflects the sends only.
                if (success && ipFilterReloaded)
                {
                    UpdateActionStatusText("ViewModel.NetworkServicesTabViewModel.Status.NetworkServiceSettingsImported");
                }
            }
            catch (Exception ex)
            {
                // Only exceptions that escape the model calls arrive here, because the fetch
                // methods catch their own.
                await ShowErrorAsync(ex, ResolveParentWindow(null), "Generic Error");
                log.Error(ex.Message);
            }

            return success;
        }

        private ObservableCollection<IpFilterSettings.IpFilterItem> GetIpFilterItems()
        {
            if (IpFilterSettings == null)
            {
                return new ObservableCollection<IpFilterSettings.IpFilterItem> { };
            }

            if (IsWhiteListRuleType == false)
            {
                return new ObservableCollection<IpFilterSettings.IpFilterItem>(IpFilterSettings.Black_List);
            }
            else
            {
                return new ObservableCollection<IpFilterSettings.IpFilterItem>(IpFilterSettings.White_List);
            }
        }

        private bool UserInputValidated()
        {
            bool success = true;

            return success;
        }
    }
}
