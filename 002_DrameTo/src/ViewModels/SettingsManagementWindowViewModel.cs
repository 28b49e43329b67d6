/*
 * Lets the user export the connected camera's current settings to a file, and import such a file
 * back into the camera section by section. Import checks the path, asks for confirmation and
 * parses the file once. It then sets the importing flags, closes the live view and stops the OSD
 * preview. Next it calls each requested section's import on the main window's tab view models in a
 * fixed order, checking the abort flag before each. It collects the results into one summary, then
 * restores the live view and preview. Export fetches every settings group, wraps them in a
 * CameraSettingsIO and writes it out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.Utilities;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Helpers;
using DrameTo.Localization;
using DrameTo.Services;
using DrameTo.Views;
using BraneTia;
using NLog;
using BeldaVo;

namespace DrameTo.ViewModels
{
    public partial class SettingsManagementWindowViewModel : ViewModelBase
    {
        #region Fields
        private readonly Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Backs IsWaiting; it is set true just before each awaited section import and false once
        /// that section returns.
        /// </summary>
        private bool isWaiting;
        /// <summary>
        /// Backs UserRequestedAbort; the import reads it between sections and clears it once the
        /// import completes or fails part way.
        /// </summary>
        private bool userRequestedAbort;

        /// <summary>
        /// Set by the file picker in BrowseSettingsFileButtonPressedAsync and checked by
        /// ImportSettingsUserInputIsValid before any parsing.
        /// </summary>
        [ObservableProperty] private string importSettingsFilepath = string.Empty;
        /// <summary>
        /// Despite the name, the folder picker stores a folder path here; export writes into it,
        /// also passing the device id read from the camera.
        /// </summary>
        [ObservableProperty] private string exportSettingsFilepath = string.Empty;
        /// <summary>
        /// Shows the current section while importing, then the short result or the error text.
        /// </summary>
        [ObservableProperty] private string importSettingsStatus = string.Empty;
        /// <summary>
        /// Cleared at the start of import and export; export always sets it back, import only when
        /// the camera is still connected.
        /// </summary>
        [ObservableProperty] private bool isUiEnabled = true;

        // Import settings options
        [ObservableProperty] private bool isImportStreamSettingsRequested = true;
        /// <summary>
        /// Like the stream flag above, each of these gates one step of
        /// ImportSettingsButtonPressedAsync. They all start true, so by default every section is
        /// imported.
        /// </summary>
        [ObservableProperty] private bool isImportSensorSettingsRequested = true;
        [ObservableProperty] private bool isImportNetworkSettingsRequested = true;
        [ObservableProperty] private bool isImportPortSettingsRequested = true; // Camera Management: Serial Port, Upgrade Port
        [ObservableProperty] private bool isImportTriggerSettingsRequested = true;
        [ObservableProperty] private bool isImportDeviceTimeSettingsRequested = true;  // Device Settings: Time Zone, NTP Settings
        [ObservableProperty] private bool isImportOsdSettingsRequested = true;          // Device Settings: OSD
        [ObservableProperty] private bool isImportUserSettingsRequested = true;
        /// <summary>
        /// The CVBS step and the network-service step are awaited but their results are not
        /// recorded, so they never appear in the failure list.
        /// </summary>
        [ObservableProperty] private bool isImportCvbsSettingsRequested = true;
        [ObservableProperty] private bool isImportNetworkServiceSettingsRequested = true;   // Network Services: Port Mapping, IP Filter Settings, DDNS Settings
        #endregion

        #region Constructor
        public SettingsManagementWindowViewModel()
        {
            // Weak subscription: the LocalizationManager singleton does not keep this view model
            // alive, and a culture change refreshes the tooltip texts.
            WeakEventHandlerManager.Subscribe<LocalizationManager, PropertyChangedEventArgs, SettingsManagementWindowViewModel>(LocalizationManager.Instance, nameof(LocalizationManager.PropertyChanged), LocalizationManagerOnPropertyChanged);
        }
        #endregion

        /// <summary>
        /// Raised at the end of an import that got past confirmation and parsing without throwing,
        /// so the view can close the window.
        /// </summary>
        public event EventHandler? OnRequestClose;

        #region Properties
        /// <summary>
        /// Has no change notification of its own; only the import method sets it, around each
        /// section.
        /// </summary>
        public bool IsWaiting
        {
            get => isWaiting;
            private set
            {
                isWaiting = value;
            }
        }

        /// <summary>
        /// Public so other code can request an abort while an import is awaiting. It is only read
        /// between sections, so the section in progress always runs to its end.
        /// </summary>
        public bool UserRequestedAbort { get => userRequestedAbort; set => userRequestedAbort = value; }

        /// <summary>
        /// Each tooltip getter looks the text up again, so raising change notification is enough to
        /// show the new language.
        /// </summary>
        public string BrowseSettingsFileButtonTooltip => L("ViewModel.SettingsManagementWindowViewModel.Tooltip.BrowseSettingsFile");

        public string ImportSettingsButtonTooltip => L("ViewModel.SettingsManagementWindowViewModel.Tooltip.ImportSettings");

        public string BrowseSettingsDestinationButtonTooltip => L("ViewModel.SettingsManagementWindowViewModel.Tooltip.BrowseExportDestination");

        public string ExportSettingsButtonTooltip => L("ViewModel.SettingsManagementWindowViewModel.Tooltip.ExportSettings");
        #endregion

        #region Commands
        /*
        * Apply button press command
        * Description : closes import settings options window.
        * Returns: none
        */
        [RelayCommand]
        public void ApplyButtonPressed(Button btn)
        {
            // The option flags are not read here; they are read later, when the import runs.
            App.WindowManager.CloseImportSettingsOptionsWindow();
        }

        #region Import Settings Tab Controls
        /*
        * Browse settings file button press command
        * Description : Opens a file dialog to select a settings file for importing.
        * Returns: void
        */
        [RelayCommand]
        public async Task BrowseSettingsFileButtonPressedAsync(Button btn)
        {
            // GetParentWindow falls back to the main view, so this returns early only when no
            // window can be found at all.
            Window? window = GetParentWindow(btn);
            if (window == null)
            {
                return;
            }

            IStorageProvider storageProvider = window.StorageProvider;

            // Configure file open options
            FilePickerOpenOptions openOptions = new()
            {
                Title = L("ViewModel.SettingsManagementWindowViewModel.DialogTitle.BrowseSettingsFile"),
                AllowMultiple = false,
            };

            // AllowMultiple is false, so at most one file comes back; a cancelled dialog gives an
            // empty list and leaves the path unchanged.
            IReadOnlyList<IStorageFile> result = await storageProvider.OpenFilePickerAsync(openOptions);

            if (result.Count > 0)
            {
                // TryGetLocalPath gives null for items with no local file path, so those picks are
                // ignored.
                string? filePath = result[0].TryGetLocalPath();
                if (!string.IsNullOrEmpty(filePath))
                {
                    ImportSettingsFilepath = filePath;
                }
            }
        }

        /*
        * Import settings options button press command
        * Description : Opens import settings options window.
        * Returns: void
        */
        [RelayCommand]
        public void ImportSettingsOptionsButtonPressed()
        {
            // Opens the window that edits the IsImport…Requested flags; they are read when the
            // import runs.
            App.WindowManager.OpenImportSettingsOptionsWindow();
        }

        /*
        * Import settings button press command
        * Description : imports camera settings from a settings file.
        * Returns: void
        */
        [RelayCommand]
        public async Task ImportSettingsButtonPressedAsync(Button btn)
        {
            // Used as owner of every message box below, including those shown from the catch
            // blocks.
            Window? parent = GetParentWindow(btn);
            // Every result starts true, so a section that was not requested counts as a success in
            // the final check.
            bool streamSettingsImported = true;
            bool sensorSettingsImported = true;
            bool triggerSettingsImported = true;
            bool timeZoneSettingsImported = true;
            bool osdSettingsImported = true;
            bool userSettingsImported = true;
            bool networkSettingsImported = true;
            bool portSettingsImported = true;

            // Raised for the whole import and not restored by this method.
            App.ModelServices.TIMEOUTERRORMS = 70000; // 70 seconds, ensures HTTPS call won't timeout early, module and option dependent.
            // Recorded before the live view is closed, so that it is reopened only if it was open.
            bool liveViewWasOpen = false;
            
            try
            {
                // Disabled before validation, so even the validation error path goes through
                // finally to re-enable it.
                IsUiEnabled = false;
                // Throws on an empty path. It returns false when the path has no file name, for
                // example one ending in a separator, and then nothing happens beyond the finally
                // block.
                if (ImportSettingsUserInputIsValid())
                {
                    string confirmMessage = L("ViewModel.SettingsManagementWindowViewModel.Message.ImportConfirmation");

                    MessageBox.MessageBoxResult confirmResult = await MessageBox.Show(
                        parent, confirmMessage,
                        L("ViewModel.SettingsManagementWindowViewModel.Title.ImportSettingsConfirmation"), MessageBox.MessageBoxButtons.YesNo);

                    // Any answer but Yes returns here before ImportInProgress is set, so finally
                    // only re-enables the UI and updates the tabs.
                    if (confirmResult != MessageBox.MessageBoxResult.Yes)
                    {
                        return;
                    }

                    // The file is parsed once, before anything is marked as importing or sent to
                    // the camera, so a file that is not a settings file stops here.
                    CameraSettingsIO importedSettings = CameraSettingsIO.ImportCameraSettings(ImportSettingsFilepath);

                    ((MainWindowViewModel)App.WindowManager.MainView.DataContext).SetImportingSettingsFlag(true);
                    // This flag also tells finally whether the import stopped part way: the normal
                    // path clears it before finally runs.
                    App.ModelServices.ImportInProgress = true;
                    // Checked before CloseLiveView so the open state is known afterwards.
                    if (App.WindowManager.LiveView != null)
                    {
                        liveViewWasOpen = true;
                    }
                    App.WindowManager.CloseLiveView(); // Closes the live view if it is open
                    ((MainWindowViewModel)App.WindowManager.MainView.DataContext).LiveViewButtonEnabled = false;

                    ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DeviceSettingsTabVm.StopOSDPreview();

                    // CVBS goes first and uses the combined check, so an abort skips it without
                    // recording a failure.
                    if (IsImportCvbsSettingsRequested && !UserRequestedAbort)
                    {
                        IsWaiting = true;
                        ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportingCvbsSettings");
                        await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DeviceSettingsTabVm.ImportCvbsSystemSettings(importedSettings.CvbsSettings);
                        IsWaiting = false;
                    }

                    // Each requested section follows this pattern: after an abort it is marked as
                    // not imported and the camera is not called; otherwise it shows its status and
                    // stores the bool the tab view model returns.
                    if (IsImportStreamSettingsRequested)
                    {
                        if (UserRequestedAbort)
                        {
                            streamSettingsImported = false;
                        }
                        else
                        {
                            IsWaiting = true;
                            ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportingStreamSettings");
                            streamSettingsImported = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).StreamSettingsTabVm.ImportStreamSettings(importedSettings.StreamSettings);
                            IsWaiting = false;
                        }
                    }
                    if (IsImportSensorSettingsRequested)
                    {
                        if (UserRequestedAbort)
                        {
                            sensorSettingsImported = false;
                        }
                        else
                        {
                            IsWaiting = true;
                            ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportingSensorSettings");
                            // Receives the result of the sensor settings import.
                            sensorSettingsImported = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).SensorSettingsTabVm.ImportSensorSettings(importedSettings.SensorSettings);    // false if import failed
                            IsWaiting = false;
                        }
                    }
                    if (IsImportTriggerSettingsRequested)
                    {
                        if (UserRequestedAbort)
                        {
                            triggerSettingsImported = false;
                        }
                        else
                        {
                            IsWaiting = true;
                            ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportingTriggerSettings");
                            triggerSettingsImported = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).TriggerSettingsTabVm.ImportTriggerSettings(importedSettings.TriggerSettings);
                            IsWaiting = false;
                        }
                    }

                    if (IsImportDeviceTimeSettingsRequested)
                    {
                        if (UserRequestedAbort)
                        {
                            timeZoneSettingsImported = false;
                        }
                        else
                        {
                            IsWaiting = true;
                            ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportingDeviceTimeSettings");
                            // Time zone and NTP are imported in one call and reported together as
                            // the time zone result.
                            timeZoneSettingsImported = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DeviceSettingsTabVm.ImportTimeZoneNtpSettings(importedSettings.TimeZoneSettings, importedSettings.NtpSettings);
                            IsWaiting = false;
                        }
                    }

                    if (IsImportOsdSettingsRequested)
                    {
                        if (UserRequestedAbort)
                        {
                            osdSettingsImported = false;
                        }
                        else
                        {
                            IsWaiting = true;
                            ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportingOsdSettings");
                            osdSettingsImported = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DeviceSettingsTabVm.ImportOsdSettings(importedSettings.OsdSettings);
                            IsWaiting = false;
                        }
                    }

                    // Port mapping, IP filter and DDNS are sent together; like CVBS, an abort
                    // skips this without a failure entry.
                    if (IsImportNetworkServiceSettingsRequested && !UserRequestedAbort)
                    {
                        IsWaiting = true;
                        ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportingNetworkServiceSettings");
                        await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).NetworkServicesTabVm.ImportNetworkServiceSettings(importedSettings.PortMapSettings, importedSettings.IpFilterSettings, importedSettings.DdnsSettings);
                        IsWaiting = false;
                    }

                    if (IsImportUserSettingsRequested)
                    {
                        if (UserRequestedAbort)
                        {
                            userSettingsImported = false;
                        }
                        else
                        {
                            IsWaiting = true;
                            ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportingUserSettings");
                            userSettingsImported = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).UserSettingsTabVm.ImportUserSettings(importedSettings.UserSettings);
                            IsWaiting = false;
                        }
                    }

                    // Port settings come before network settings so both are applied within the
                    // same session.
                    if (IsImportPortSettingsRequested)
                    {
                        // Marked as not imported if an abort arrived after the user settings step.
                        if (UserRequestedAbort)
                        {
                            portSettingsImported = false;
                        }
                        else
                        {
                            IsWaiting = true;
                            ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportingPortSettings");
                            portSettingsImported = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DeviceSettingsTabVm.ImportPortSettings(importedSettings.PortSettings);
                            IsWaiting = false;
                        }
                    }

                    // Network settings are imported last, after the port settings.
                    if (IsImportNetworkSettingsRequested)
                    {
                        if (UserRequestedAbort)
                        {
                            networkSettingsImported = false;
                        }
                        else
                        {
                            // IsWaiting is not cleared after this section; it stays true until
                            // after the result dialog.
                            IsWaiting = true;
                            ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportingNetworkSettings");
                            networkSettingsImported = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DeviceSettingsTabVm.ImportNetworkSettings(importedSettings.NetworkSettings);
                        }
                    }

                    // The short text goes to the status line and the main window, the long text to
                    // the result dialog, and the log text to the log file.
                    string statusStrShort = string.Empty;
                    string statusStrShortMsgKey = string.Empty;
                    string statusStrLong = string.Empty;
                    string importStatusLogMessage = string.Empty;

                    // Single & evaluates all eight results; any false takes the failure branch.
                    // For example, only sensor false gives the failure header plus one sensor
                    // line, and a log line ending in "[Sensor Settings]".
                    if (streamSettingsImported & sensorSettingsImported & timeZoneSettingsImported & triggerSettingsImported & userSettingsImported & networkSettingsImported & portSettingsImported & osdSettingsImported)     // Import Successful!
                    {
                        statusStrShortMsgKey = "ViewModel.SettingsManagementWindowViewModel.Message.ImportSuccessShort";
                        statusStrShort = L(statusStrShortMsgKey);
                        statusStrLong = statusStrShort;
                        importStatusLogMessage = "Imported camera settings.";
                    }
                    else       // Import Failed!
                    {
                        statusStrShortMsgKey = "ViewModel.SettingsManagementWindowViewModel.Message.ImportFailedShort";
                        statusStrShort = L(statusStrShortMsgKey);
                        statusStrLong = L("ViewModel.SettingsManagementWindowViewModel.Message.ImportFailedDetailsHeader");
                        importStatusLogMessage = "Failed to import the following settings:";

                        // Failed items are added in the same order as the sections are imported,
                        // each formatted with the same localized item template.
                        if (!streamSettingsImported)
                        {
                            statusStrLong += string.Format(L("ViewModel.SettingsManagementWindowViewModel.Message.ImportFailedItemFormat"), L("Common.Label.StreamSettings"));
                            importStatusLogMessage += " [Stream Settings]";
                        }

                        if (!sensorSettingsImported)
                        {
                            statusStrLong += string.Format(L("ViewModel.SettingsManagementWindowViewModel.Message.ImportFailedItemFormat"), L("Common.Label.SensorSettings"));
                            importStatusLogMessage += " [Sensor Settings]";
                        }

                        if (!triggerSettingsImported)
                        {
                            statusStrLong += string.Format(L("ViewModel.SettingsManagementWindowViewModel.Message.ImportFailedItemFormat"), L("Common.Label.TriggerSettings"));
                            importStatusLogMessage += " [Trigger Settings]";
                        }

                        if (!timeZoneSettingsImported)
                        {
                            statusStrLong += string.Format(L("ViewModel.SettingsManagementWindowViewModel.Message.ImportFailedItemFormat"), L("ViewModel.SettingsManagementWindowViewModel.Label.TimeZoneSettings"));
                            importStatusLogMessage += " [Time Zone Settings]";
                        }

                        if (!osdSettingsImported)
                        {
                            statusStrLong += string.Format(L("ViewModel.SettingsManagementWindowViewModel.Message.ImportFailedItemFormat"), L("ViewModel.SettingsManagementWindowViewModel.Label.OsdSettings"));
                            importStatusLogMessage += " [OSD Settings]";
                        }

                        if (!userSettingsImported)
                        {
                            statusStrLong += string.Format(L("ViewModel.SettingsManagementWindowViewModel.Message.ImportFailedItemFormat"), L("Common.Label.UserSettings"));
                            importStatusLogMessage += " [User Settings]";
                        }

                        if (!portSettingsImported)
                        {
                            statusStrLong += string.Format(L("ViewModel.SettingsManagementWindowViewModel.Message.ImportFailedItemFormat"), L("View.ImportSettingsOptionsWindow.Lbl_PortSettings"));
                            importStatusLogMessage += " [Port Settings]";
                        }

                        if (!networkSettingsImported)
                        {
                            statusStrLong += string.Format(L("ViewModel.SettingsManagementWindowViewModel.Message.ImportFailedItemFormat"), L("Common.Label.NetworkSettings"));
                            importStatusLogMessage += " [Network Settings]";
                        }
                    }
                    // An abort replaces the success or failure texts built above, whatever they
                    // contained.
                    if (UserRequestedAbort)       // abort message
                    {
                        statusStrShortMsgKey = "ViewModel.SettingsManagementWindowViewModel.Message.ImportAbortedShort";
                        statusStrShort = L(statusStrShortMsgKey);
                        statusStrLong = L("ViewModel.SettingsManagementWindowViewModel.Message.ImportAbortedLong");
                        importStatusLogMessage = "Import aborted. All desired settings may not have been imported.";
                    }
                    ImportSettingsStatus = statusStrShort;

                    ((MainWindowViewModel)App.WindowManager.MainView.DataContext).UpdateActionStatusText(statusStrShortMsgKey);

                    // Written before the dialog, so the log entry exists even while the dialog is
                    // still open.
                    log.Info(importStatusLogMessage);
                    // Awaited, so the importing flags stay set until the user closes the result
                    // dialog.
                    await MessageBox.Show(parent, statusStrLong, L("ViewModel.SettingsManagementWindowViewModel.Title.ImportSettingsResult"), MessageBox.MessageBoxButtons.Ok);
                    ((MainWindowViewModel)App.WindowManager.MainView.DataContext).SetImportingSettingsFlag(false);
                    // Cleared here, so on the normal path the recovery block in finally is
                    // skipped.
                    App.ModelServices.ImportInProgress = false;

                    // When the camera is disconnected, only the tab enable state is refreshed; the
                    // live view and OSD preview are not restarted.
                    if (!App.ModelServices.IsCameraConnected)
                    {
                        ((MainWindowViewModel)App.WindowManager.MainView.DataContext).UpdateTabControlEnable();
                    }
                    else
                    {
                        ((MainWindowViewModel)App.WindowManager.MainView.DataContext).LiveViewButtonEnabled = true;

                        if (liveViewWasOpen)
                        {
                            // Reopened after a three second delay instead of at once.
                            DispatcherTimer.RunOnce(App.WindowManager.OpenLiveViewWindow, TimeSpan.FromSeconds(3));
                        }

                        // The OSD preview is restarted after the same three second delay, whether
                        // or not the live view was open.
                        DispatcherTimer.RunOnce(() =>
                        {
                            ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DeviceSettingsTabVm.StartOSDPreview();
                        }, TimeSpan.FromSeconds(3));
                    }
                    // Clears the waiting state left set by the network settings step.
                    IsWaiting = false;

                    // The abort request is cleared here, so the next import starts without it. If
                    // the import throws, finally clears it.
                    if (UserRequestedAbort)
                    {
                        ((MainWindowViewModel)App.WindowManager.MainView.DataContext).CameraActionRequested = false;
                        ((MainWindowViewModel)App.WindowManager.MainView.DataContext).UpdateTabControlEnable();
                        UserRequestedAbort = false;
                    }

                    // Reached only after the whole import finished without throwing.
                    OnRequestClose?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (UserInputException ex)
            {
                // Comes from ImportSettingsUserInputIsValid when the path is empty.
                ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.UserInputError");

                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.UserInputError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (ArgumentException ex)
            {
                // Every ArgumentException that reaches here, including one from parsing the file,
                // is shown with the file-not-found status and title.
                ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.FileNotFoundInPath");

                log.Error(ex.Message);
                await MessageBox.Show(parent, ex.Message,
                    L("ViewModel.SettingsManagementWindowViewModel.Title.FileNotFound"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (Exception ex)
            {
                // Any other failure, including one raised in the middle of the section imports,
                // ends here; finally then undoes the importing state.
                ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.ImportSettingsError");

                log.Error(ex.Message);
                await MessageBox.Show(parent, ex.Message,
                    L("ViewModel.SettingsManagementWindowViewModel.Title.ImportSettingsError"), MessageBox.MessageBoxButtons.Ok);
            }
            finally
            {
                // Still set only when the import threw part way: clear the importing state so the
                // window can close and the connection watch and live view work again, and bring
                // back the live view and OSD preview the import stopped.
                if (App.ModelServices.ImportInProgress)
                {
                    ((MainWindowViewModel)App.WindowManager.MainView.DataContext).SetImportingSettingsFlag(false);
                    App.ModelServices.ImportInProgress = false;
                    ((MainWindowViewModel)App.WindowManager.MainView.DataContext).LiveViewButtonEnabled = App.ModelServices.IsCameraConnected;
                    // Clears any abort request here because the normal-path clearing was skipped.
                    UserRequestedAbort = false;
                    if (App.ModelServices.IsCameraConnected)
                    {
                        ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DeviceSettingsTabVm.StartOSDPreview();
                        if (liveViewWasOpen)
                        {
                            // Reopened at once, unlike the delayed reopen on the normal path.
                            App.WindowManager.OpenLiveViewWindow();
                        }
                    }
                }

                // If the connection was lost, the settings controls stay disabled.
                if (App.ModelServices.IsCameraConnected)
                {
                    IsUiEnabled = true;
                }
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext).UpdateTabControlEnable();
            }
        }
        #endregion

        #region Export Settings tab Controls
        /*
        * Browse for settings export destination button press command
        * Description : Browses for destination export folder.
        * Returns: void
        */
        [RelayCommand]
        public async Task BrowseExportFileButtonPressedAsync(Button btn)
        {
            // Same window lookup as the import browse command.
            Window? window = GetParentWindow(btn);
            if (window == null)
            {
                return;
            }

            IStorageProvider storageProvider = window.StorageProvider;

            // Configure folder picker options
            FolderPickerOpenOptions folderOptions = new()
            {
                Title = L("ViewModel.SettingsManagementWindowViewModel.DialogTitle.SelectExportFolder"),
            };

            // An empty list means the dialog was cancelled; the stored path then stays as it was.
            IReadOnlyList<IStorageFolder> result = await storageProvider.OpenFolderPickerAsync(folderOptions);

            if (result.Count > 0)
            {
                // A folder with no local path is ignored.
                string? folderPath = result[0].TryGetLocalPath();
                if (!string.IsNullOrEmpty(folderPath))
                {
                    ExportSettingsFilepath = folderPath;
                }
            }
        }

        /*
        * Export settings button press command
        * Description : Export the camera settings to a settings file.
        * Returns: void
        */
        [RelayCommand]
        public async Task ExportButtonPressedAsync(Button btn)
        {
            // The owner window for all export message boxes.
            Window? parent = GetParentWindow(btn);
            // Set only after the file is written, so the success dialog in finally appears only
            // for a finished export.
            bool exportSuccess = false;

            try
            {
                // Always re-enabled in finally, whatever the outcome.
                IsUiEnabled = false;
                // Throws when the field is empty. It returns false when the path has no directory
                // part, and the export is then skipped with no message.
                if (ExportSettingsUserInputIsValid())
                {
                    // Get all desired settings
                    GeneralSettings generalSettings = await App.ModelServices.GetGeneralSettings();
                    // The groups are fetched one after another; the first failure jumps to the
                    // matching catch and nothing is written.
                    StreamSettings streamSettings = await App.ModelServices.FetchSelectedStreamSettings();
                    SensorSettings sensorSettings = await App.ModelServices.FetchSensorSettings();
                    NetworkSettings networkSettings = await App.ModelServices.FetchNetworkSettings();
                    PortSettings portSettings = await App.ModelServices.FetchPortSettings();

                    // Stays null when the camera does not support self-clean, and is passed on as
                    // null to CameraSettingsIO.
                    TriggerSettings? triggerSettings = null;
                    // Software versions 31 and above support self-clean
                    string SOFTwareFormat = ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DevInfoTabVm.GeneralCamSettings.SoftWareInfo.Split('.').ElementAtOrDefault(8) ?? string.Empty;
                    // The ninth dot-separated part of the software info is used. A part of three
                    // or more characters is cut to its first two, a shorter one is used as it is,
                    // and a missing part gives an empty string, which fails TryParse.
                    string temp = SOFTwareFormat;

                    if (SOFTwareFormat.Length > 2)
                    {
                        temp = SOFTwareFormat.Substring(0, 2);
                    }

                    // One camera type always qualifies. The other qualifies only when its parsed
                    // version is 31 or above, and any other type takes the warning branch.
                    if (App.ModelServices.CameraType.Id == Constants.DalsanixTypeId.NDAA
                        || (App.ModelServices.CameraType.Id == Constants.DalsanixTypeId.Hisilicon && int.TryParse(temp, out int vNumber) && vNumber >= 31))
                    {
                        // Uses the HTTP port from the port settings fetched above, with the stored
                        // login.
                        triggerSettings = await HttpServices.FetchSelfCleanSettings(App.ModelServices.Login.Ip,
                                                                                    App.ModelServices.Login.Uname,
                                                                                    App.ModelServices.Login.Pswd,
                                                                                    portSettings.Http);
                    }
                    else
                    {
                        // Only a warning: the export goes on without trigger settings.
                        string msg = L("ViewModel.SettingsManagementWindowViewModel.Message.UnsupportedTriggerExport");
                        await MessageBox.Show(parent, msg, L("ViewModel.SettingsManagementWindowViewModel.Title.UnsupportedExportWarning"), MessageBox.MessageBoxButtons.Ok);
                    }

                    TimeZoneSettings timeZoneSettings = await App.ModelServices.FetchTimeZoneSettings();
                    NtpServerSettings ntpSettings = await App.ModelServices.FetchNtpSettings();
                    UserPrivilegeSettings userSettings = await App.ModelServices.FetchUserPrivilegeSettings();
                    OSDSettings osdSettings = await App.ModelServices.FetchOSDSettings();
                    // These model calls are synchronous, so they run on the thread pool to keep
                    // the UI thread responsive.
                    PortMappingSettings portMapSettings = await Task.Run(() => App.ModelServices.Model.GetPortMappingSettings());
                    IpFilterSettings ipFilterSettings = await Task.Run(() => App.ModelServices.Model.GetIpFilterSettings());
                    DDNSSettings dnsSettings = await Task.Run(() => App.ModelServices.Model.GetDdnsSettings());
                    CVBSSettings cvbsSetings = await App.ModelServices.FetchCVBSSettings();

                    // Export settings
                    CameraSettingsIO exportedSettings = new(generalSettings, streamSettings, sensorSettings, networkSettings, portSettings, timeZoneSettings, ntpSettings, triggerSettings, userSettings, osdSettings, cvbsSetings, portMapSettings, ipFilterSettings, dnsSettings);
                    // Writes into ExportSettingsFilepath; the device id comes from the general
                    // settings fetched first.
                    CameraSettingsIO.ExportCameraSettings(exportedSettings, ExportSettingsFilepath, generalSettings.DeviceId);
                    exportSuccess = true;
                }
            }
            catch (UserInputException ex)
            {
                // The more specific exceptions are caught first, and each has its own dialog
                // title; the last catch takes everything else.
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.UserInputError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (ArgumentException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.DirectoryNotFound"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (FailedToCommunicateException ex)
            {
                // Communication failures get the connection-error title.
                log.Error(ex.Message);
                string msg = ex.Message;
                await MessageBox.Show(parent, msg, L("Common.MessageBoxTitle.ConnectionError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (DalsanixException ex)
            {
                // Errors raised by the camera library get the camera-error title.
                log.Error(ex.Message);
                string msg = ex.Message;
                await MessageBox.Show(parent, msg, L("Common.MessageBoxTitle.CameraError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                string msg = ex.Message;
                await MessageBox.Show(parent, msg, L("Common.MessageBoxTitle.ExportSettingsError"), MessageBox.MessageBoxButtons.Ok);
            }
            finally
            {
                // Unlike import, the UI is re-enabled here whatever the connection state.
                IsUiEnabled = true;

                // Shown from finally, so it comes after the controls are enabled again.
                if (exportSuccess)
                {
                    string exportSuccessMessage = L("Common.Message.ExportedCameraSettings");
                    log.Info("Exported camera settings");
                    await MessageBox.Show(parent, exportSuccessMessage, L("Common.MessageBoxTitle.ExportSettingsSuccess"), MessageBox.MessageBoxButtons.Ok);
                }
            }
        }
        #endregion
        #endregion

        #region Helpers
        private static Window? GetParentWindow(Control? control)
        {
            // Uses the control's visual root when it is a Window, and otherwise, or for a null
            // control, the main view.
            return (control?.GetVisualRoot() as Window) ?? App.WindowManager.MainView;
        }

        private void LocalizationManagerOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Other LocalizationManager property changes are ignored; only a culture change
            // refreshes the four tooltips.
            if (e.PropertyName == "CurrentCulture")
            {
                OnPropertyChanged(nameof(BrowseSettingsFileButtonTooltip));
                OnPropertyChanged(nameof(ImportSettingsButtonTooltip));
                OnPropertyChanged(nameof(BrowseSettingsDestinationButtonTooltip));
                OnPropertyChanged(nameof(ExportSettingsButtonTooltip));
            }
        }

        /// <summary>
        /// Throws for an empty path. The empty check is exact, so a whitespace-only path gets past
        /// it and fails later, in parsing.
        /// </summary>
        private bool ImportSettingsUserInputIsValid()
        {
            // Check for empty text
            if (ImportSettingsFilepath == string.Empty)
            {
                throw new UserInputException(L("ViewModel.SettingsManagementWindowViewModel.Validation.SettingsFileRequired"));
            }

            // For example, a path ending in a directory separator has an empty file name and
            // returns false, so the import stops without a message.
            return !string.IsNullOrEmpty(System.IO.Path.GetFileName(ImportSettingsFilepath));
        }
        private bool ExportSettingsUserInputIsValid()
        {
            // Check for empty text
            if (ExportSettingsFilepath == string.Empty)
            {
                throw new UserInputException(L("Common.Message.DirectoryExportRequired"));
            }
            // For a drive root such as "C:\", GetDirectoryName returns null, and for a bare name
            // with no separator it returns an empty string; both give false, so the export is
            // skipped.
            return !string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(ExportSettingsFilepath));
        }
        #endregion
    }
}
