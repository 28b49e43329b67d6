/*
 * Backs the camera maintenance tab: it restarts or factory-resets the connected camera, uploads a
 * firmware file, opens the settings import/export window, exports camera logs and opens help pages
 * with the system's default handler. Restart, factory reset and firmware upload share one pattern:
 * confirm in a message box, close the live view and stop the OSD preview, mark the main window
 * busy and set App.ModelServices.RestartingCamera, call the camera service, and on success
 * disconnect, refresh IsCameraConnected, reconnect and switch to the first tab. A finally block
 * then clears the busy state, RestartingCamera and the button locks, whether the call succeeded,
 * failed or threw. Exceptions are mapped by type to localized titles and shown through
 * ShowErrorAsync. State is shared with the rest of the app through App.ModelServices,
 * App.WindowManager and the MainWindowViewModel held in the main view's DataContext.
 */
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Helpers;
using DrameTo.Models;
using DrameTo.Views;
using NLog;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using static DrameTo.Views.MessageBox;

namespace DrameTo.ViewModels
{
    public partial class MaintenanceTabViewModel : ViewModelBase
    {
        private Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The CommunityToolkit [ObservableProperty] attribute generates a public property with
        /// change notification for each field below, for example ModelServices from modelServices.
        /// Bindings must use the generated property names.
        /// </summary>
        [ObservableProperty]
        private CameraServices modelServices;

        /// <summary>
        /// Local path of the firmware file chosen in BrowseFirmwareButtonPressed.
        /// FirmwareUpdateButtonPressed uploads this path, and an empty value makes
        /// IsFwUpdatePathUserInputValid throw a UserInputException.
        /// </summary>
        [ObservableProperty]
        private string fwUpdatePath = string.Empty;

        [ObservableProperty]
        private string importSettingsFilepath = string.Empty;

        [ObservableProperty]
        private string exportSettingsFilepath = string.Empty;

        [ObservableProperty]
        private bool isImportExportEnabled;

        [ObservableProperty]
        private bool isLogExportEnabled;

        /// <summary>
        /// Starts as true. Factory reset, firmware upload and log export set it to false while they
        /// run and back to true in their finally blocks, so that the tab's controls stay locked
        /// during the operation.
        /// </summary>
        [ObservableProperty]
        private bool isUiEnabled = true;

        /// <summary>
        /// Passed to FactoryResetCamera to choose whether the reset keeps the camera's IP settings.
        /// </summary>
        [ObservableProperty]
        private bool isIpReserved;

        /// <summary>
        /// Set only by UpdateMaintenanceSettings, which ties it to the logged-in user name.
        /// </summary>
        [ObservableProperty]
        private bool isFwUpdateEnabled;

        /// <summary>
        /// Folder chosen in BrowseLogExportFileButtonPressedAsync. IsValidPathInput checks it
        /// before logs are exported.
        /// </summary>
        [ObservableProperty]
        private string exportLogsFilepath = string.Empty;

        public MaintenanceTabViewModel()
        {
            // Keeps a reference to the same service object held by App, so bindings through
            // ModelServices see the same state that the command handlers change through
            // App.ModelServices.
            ModelServices = App.ModelServices;
        }

        /// <summary>
        /// Each tooltip is resolved through L with a localization key each time it is read, so it
        /// follows the current language.
        /// </summary>
        public string RestartCameraButtonTooltip => L("ViewModel.MaintenanceTabViewModel.Tooltip.RestartCamera");
        public string FactoryResetCameraButtonTooltip => L("ViewModel.MaintenanceTabViewModel.Tooltip.FactoryResetCamera");
        public string ReserveIpCheckboxTooltip => L("ViewModel.MaintenanceTabViewModel.Tooltip.ReserveIp");
        public string BrowseFwButtonTooltip => L("ViewModel.MaintenanceTabViewModel.Tooltip.BrowseFirmware");
        public string UpdateCameraButtonTooltip => L("ViewModel.MaintenanceTabViewModel.Tooltip.UpdateCamera");

        /// <summary>
        /// Meant to be called whenever the login changes. It enables firmware update only for the
        /// exact, case-sensitive user name "admin", so "Admin" or an empty name leaves it disabled.
        /// </summary>
        public void UpdateMaintenanceSettings()
        {
            string username = App.ModelServices.Login.Uname;
            IsFwUpdateEnabled = !String.IsNullOrEmpty(username) && username == "admin";
        }

        /// <summary>
        /// [RelayCommand] generates a command property named after the method
        /// (BrowseFirmwareButtonPressedCommand). The button that raised it is passed as the command
        /// parameter so the owning window can be found.
        /// </summary>
        [RelayCommand]
        public async Task BrowseFirmwareButtonPressed(Button btn)
        {
            var window = ResolveParentWindow(btn);
            // The storage provider lives on a window, so without a resolved parent no picker can
            // open and the command does nothing.
            if (window is null) return;

            var files = await window.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                AllowMultiple = false,
                Title = L("ViewModel.MaintenanceTabViewModel.DialogTitle.BrowseFirmwareFile")
            });
            // The list is empty when the user cancels, and then the current path is kept.
            if(files.Count > 0)
            {
                // TryGetLocalPath returns null for items that have no local file-system path.
                // Those are ignored rather than stored as an empty path.
                var path = files[0].TryGetLocalPath();
                if (!string.IsNullOrEmpty(path))
                {
                    FwUpdatePath = path;
                }
            }
        }

        /// <summary>
        /// For a method ending in Async, the toolkit drops that suffix from the command name,
        /// giving FactoryResetButtonPressedCommand.
        /// </summary>
        [RelayCommand]
        public async Task FactoryResetButtonPressedAsync(Button btn)
        {
            var parent = ResolveParentWindow(btn);
            // Sets the service's error timeout before the reset starts: 70000 for the Hisilicon
            // camera type and 90000 for any other type.
            App.ModelServices.TIMEOUTERRORMS = (App.ModelServices.CameraType.Id == Constants.DalsanixTypeId.Hisilicon) ? 70000 : 90000;
            var message = L("ViewModel.MaintenanceTabViewModel.Message.FactoryResetWarning");
            var response = await Views.MessageBox.Show(parent, message, L("ViewModel.MaintenanceTabViewModel.Title.FactoryResetWarning"), MessageBoxButtons.YesNo);
            // Any answer other than Yes, including closing the box, cancels before any state is
            // changed, so nothing needs restoring.
            if (response != MessageBoxResult.Yes)
            {
                return;
            }

            log.Info("Factory reset requested.");
            // Live view and the OSD preview are stopped before the camera goes down so they do not
            // keep streaming from a device that is resetting.
            App.WindowManager.CloseLiveView();

            var mainVm = GetMainWindowViewModel();
            if (mainVm is not null)
            {
                mainVm.DeviceSettingsTabVm.StopOSDPreview();
                mainVm.LiveViewButtonEnabled = false;
            }

            // Paired with SetMainWindowBusy(false) in the finally block below. Every path after
            // this point reaches that block.
            SetMainWindowBusy(true);

            try
            {
                IsUiEnabled = false;
                App.ModelServices.RestartingCamera = true;
                log.Info("Factory resetting the camera...");
                App.ModelServices.SetActionStatus("ViewModel.MaintenanceTabViewModel.Status.FactoryResetInProgress");
                // A false result from the reset skips the disconnect and reconnect entirely. No
                // message is shown, and the finally block still unlocks the UI.
                if (await App.ModelServices.FactoryResetCamera(IsIpReserved))
                {
                    // The old session is dropped first. IsCameraConnected is then re-read from the
                    // main view model so the rest of the app sees the camera as offline during the
                    // restart.
                    await App.ModelServices.DisconnectCam();
                    App.ModelServices.IsCameraConnected = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).IsCameraConnected();
                    UpdateActionStatusText("ViewModel.MaintenanceTabViewModel.Status.FactoryResetSuccessRestarting");
                    log.Info("Factory reset success.");
                    await App.ModelServices.ReconnectCamera();
                    // SwitchTabs is reached through a null-conditional call. When MainView is
                    // null, a completed task is awaited instead, so this step never throws a
                    // NullReferenceException.
                    await (App.WindowManager.MainView?.SwitchTabs(targetTabIndex: 0) ?? Task.CompletedTask);
                }
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                // The catches are ordered from specific to general. If DalsanixException is a base
                // type of FailedToCommunicateException, the connection catch has to stay first to
                // keep its own title.
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.GenericError"));
            }
            finally
            {
                // Runs after success, failure or an exception, and always re-enables the live view
                // button. The login button is not touched here.
                IsUiEnabled = true;
                App.ModelServices.RestartingCamera = false;
                SetMainWindowBusy(false);
                var vm = GetMainWindowViewModel();
                if (vm is not null)
                {
                    vm.LiveViewButtonEnabled = true;
                }
            }
        }

        /// <summary>
        /// Chooses between two upload paths based on IsFwUpdateSupported. The first path uploads
        /// with UploadFirmwareSdk, and the second fetches the HTTP port and uploads with
        /// UploadFirmwareCgi.
        /// </summary>
        [RelayCommand]
        public async Task FirmwareUpdateButtonPressed(Button btn)
        {
            var parent = ResolveParentWindow(btn);
            // Firmware installs take longer than a reset, so the timeout is 150000 for the
            // Hisilicon camera type and 330000 for any other type.
            App.ModelServices.TIMEOUTERRORMS = (App.ModelServices.CameraType.Id == Constants.DalsanixTypeId.Hisilicon) ? 150000 : 330000;
            // These two flags are read by the finally blocks. The login button is locked only when
            // both the upload and the reconnect succeed.
            bool uploadSuccessful = false;
            bool reconnected = false;

            // In this branch the user confirms before the path is validated. The UI is locked
            // first, so a missing path surfaces as a UserInputException inside the try block and
            // the finally block still unlocks everything.
            if (!await IsFwUpdateSupported())
            {
                var message = L("ViewModel.MaintenanceTabViewModel.Message.FirmwareUploadWarning");
                var result = await Views.MessageBox.Show(parent, message, L("ViewModel.MaintenanceTabViewModel.Title.UploadFirmwareWarning"), MessageBoxButtons.OkCancel);
                if (result != MessageBoxResult.Ok)
                {
                    return;
                }

                // Follows the same lock order as factory reset. The inner braces only scope vm so
                // the name can be reused in the finally block.
                IsUiEnabled = false;
                App.ModelServices.RestartingCamera = true;
                SetMainWindowBusy(true);
                {
                    var vm = GetMainWindowViewModel();
                    if (vm is not null)
                    {
                        vm.LiveViewButtonEnabled = false;
                    }
                }
                App.WindowManager.CloseLiveView();
                GetMainWindowViewModel()?.DeviceSettingsTabVm.StopOSDPreview();

                try
                {
                    if (IsFwUpdatePathUserInputValid())
                    {
                        App.ModelServices.SetActionStatus("ViewModel.MaintenanceTabViewModel.Status.UploadingFirmware");
                        log.Info("Uploading firmware to camera...");
                        // Uploads the file at FwUpdatePath. A false result shows the upload-failed
                        // message below, while an exception goes to the catch blocks.
                        uploadSuccessful = await App.ModelServices.UploadFirmwareSdk(FwUpdatePath);
                        if (uploadSuccessful)
                        {
                            await App.ModelServices.DisconnectCam();
                            App.ModelServices.IsCameraConnected = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).IsCameraConnected();
                            App.ModelServices.SetActionStatus("ViewModel.MaintenanceTabViewModel.Status.UploadSuccessInstalling");
                            log.Info("Upload success. Installing firmware and restarting camera (1-2mins)...");
                            // Hisilicon cameras reconnect with the default delay. Other types wait
                            // an initial 30000 ms, which allows for their longer install before
                            // the first reconnect attempt.
                            if (App.ModelServices.CameraType.Id == Constants.DalsanixTypeId.Hisilicon)
                            {
                                reconnected = await App.ModelServices.ReconnectCamera();
                            }
                            else
                            {
                                reconnected = await App.ModelServices.ReconnectCamera(initDelayMs: 30000);
                            }

                            // Switches to the first tab only after a successful reconnect.
                            // Otherwise the user is told that automatic login timed out.
                            if (reconnected)
                            {
                                await (App.WindowManager.MainView?.SwitchTabs(targetTabIndex: 0) ?? Task.CompletedTask);
                            }
                            else
                            {
                                var timeoutMessage = L("Common.Message.AutoLoginTimeout");
                                await Views.MessageBox.Show(parent, timeoutMessage, L("Common.MessageBoxTitle.LoginTimeout"), MessageBoxButtons.Ok);
                                // When the camera is still offline after the timeout, tab
                                // enablement is recalculated for the disconnected state and the
                                // status reports that the upload finished.
                                if (!App.ModelServices.IsCameraConnected)
                                {
                                    GetMainWindowViewModel()?.UpdateTabControlEnable();
                                    UpdateActionStatusText("ViewModel.MaintenanceTabViewModel.Status.FirmwareUploadComplete");
                                }
                            }
                        }
                        else
                        {
                            // Reuses the confirmation message variable to hold the failure text.
                            message = L("ViewModel.MaintenanceTabViewModel.Message.FirmwareUploadFailed");
                            await Views.MessageBox.Show(parent, message, L("ViewModel.MaintenanceTabViewModel.Title.FirmwareUploadError"), MessageBoxButtons.Ok);
                            UpdateActionStatusText("ViewModel.MaintenanceTabViewModel.Status.FailedToUpdateFirmware");
                        }
                    }
                }
                catch (BeldaVo.UserInputException ex)
                {
                    // A user-input error is not logged, only shown, unlike the camera and
                    // communication errors below.
                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.UserInputError"));
                }
                catch (BeldaVo.FailedToCommunicateException ex)
                {
                    log.Error(ex.Message);
                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
                }
                catch (BeldaVo.DalsanixException ex)
                {
                    log.Error(ex.Message);
                    await ShowErrorAsync(ex, parent, L("ViewModel.MaintenanceTabViewModel.Title.FirmwareUploadError"));
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    await ShowErrorAsync(ex, parent, L("ViewModel.MaintenanceTabViewModel.Title.FirmwareUploadError"));
                }
                finally
                {
                    App.ModelServices.RestartingCamera = false;
                    IsUiEnabled = true;
                    SetMainWindowBusy(false);
                    var vm = GetMainWindowViewModel();
                    if (vm is not null)
                    {
                        vm.LiveViewButtonEnabled = true;
                        // Locks the login button only when the upload succeeded and the camera
                        // came back. In every other case the button keeps its previous state.
                        if(uploadSuccessful && reconnected)
                        {
                            vm.LoginButtonEnabled = false;
                        }
                    }
                }
            }
            else
            {
                // Here the path is validated before any confirmation, so a missing path is
                // reported without ever locking the UI.
                try
                {
                    if (IsFwUpdatePathUserInputValid())
                    {
                        // Nothing is locked until the user answers Yes. A No answer returns
                        // through the finally block, which only re-enables controls that were
                        // never disabled.
                        var message = L("ViewModel.MaintenanceTabViewModel.Message.FirmwareUploadConfirmCgi");
                        var proceed = await Views.MessageBox.Show(parent, message, L("ViewModel.MaintenanceTabViewModel.Title.FirmwareUploadMessage"), MessageBoxButtons.YesNo);
                        if (proceed == MessageBoxResult.Yes)
                        {
                            IsUiEnabled = false;
                            App.ModelServices.RestartingCamera = true;
                            SetMainWindowBusy(true);
                            {
                                var vm = GetMainWindowViewModel();
                                if (vm is not null)
                                {
                                    vm.LiveViewButtonEnabled = false;
                                }
                            }
                            App.WindowManager.CloseLiveView();
                            GetMainWindowViewModel()?.DeviceSettingsTabVm.StopOSDPreview();

                            UpdateActionStatusText("ViewModel.MaintenanceTabViewModel.Status.UploadingFirmware");
                            log.Info("Uploading firmware to camera...");
                            // The CGI upload needs the camera's HTTP port, so the port settings
                            // are fetched from the camera before the upload starts.
                            var ports = await App.ModelServices.FetchPortSettings();
                            uploadSuccessful = await App.ModelServices.UploadFirmwareCgi(FwUpdatePath, ports.Http);
                            // Closes the progress window as soon as the upload returns, whatever
                            // the result. The catch blocks close it too, for uploads that throw.
                            App.WindowManager.CloseProgressBarWindow();

                            if (uploadSuccessful)
                            {
                                await App.ModelServices.DisconnectCam();
                                App.ModelServices.IsCameraConnected = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).IsCameraConnected();
                                App.ModelServices.SetActionStatus("ViewModel.MaintenanceTabViewModel.Status.UploadSuccessInstalling");
                                log.Info("Upload success. Installing firmware and restarting camera (1-2mins)...");
                                // Unlike the first path, this reconnect uses the default delay for
                                // every camera type.
                                reconnected = await App.ModelServices.ReconnectCamera();
                                if (reconnected)
                                {
                                    await (App.WindowManager.MainView?.SwitchTabs(targetTabIndex: 0) ?? Task.CompletedTask);
                                }
                                else
                                {
                                    var timeoutMessage = L("Common.Message.AutoLoginTimeout");
                                    await Views.MessageBox.Show(parent, timeoutMessage, L("Common.MessageBoxTitle.LoginTimeout"), MessageBoxButtons.Ok);
                                    if (!App.ModelServices.IsCameraConnected)
                                    {
                                        GetMainWindowViewModel()?.UpdateTabControlEnable();
                                        UpdateActionStatusText("ViewModel.MaintenanceTabViewModel.Status.FirmwareUploadComplete");
                                    }
                                }
                            }
                            else
                            {
                                message = L("ViewModel.MaintenanceTabViewModel.Message.FirmwareUploadFailed");
                                await Views.MessageBox.Show(parent, message, L("ViewModel.MaintenanceTabViewModel.Title.FirmwareUploadError"), MessageBoxButtons.Ok);
                                UpdateActionStatusText("ViewModel.MaintenanceTabViewModel.Status.FailedToUpdateFirmware");
                            }
                        }
                    }
                }
                catch (BeldaVo.UserInputException ex)
                {
                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.UserInputError"));
                }
                catch (BeldaVo.FailedToCommunicateException ex)
                {
                    // The error is shown before the progress window is closed, so the window may
                    // still be open while the message box is displayed.
                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
                    App.WindowManager.CloseProgressBarWindow();
                }
                catch (BeldaVo.DalsanixException ex)
                {
                    await ShowErrorAsync(ex, parent, L("ViewModel.MaintenanceTabViewModel.Title.FirmwareUploadError"));
                    App.WindowManager.CloseProgressBarWindow();
                }
                catch (System.Exception ex)
                {
                    await ShowErrorAsync(ex, parent, L("ViewModel.MaintenanceTabViewModel.Title.FirmwareUploadError"));
                    App.WindowManager.CloseProgressBarWindow();
                }
                finally
                {
                    IsUiEnabled = true;
                    App.ModelServices.RestartingCamera = false;
                    SetMainWindowBusy(false);
                    var vm = GetMainWindowViewModel();
                    if (vm is not null)
                    {
                        // Failure of either step gives the user both buttons back so they can log
                        // in again manually. After a full success the login button stays locked
                        // and live view is left as it was.
                        if (!uploadSuccessful || !reconnected)
                        {
                            vm.LoginButtonEnabled = true;
                            vm.LiveViewButtonEnabled = true;
                        }
                        else
                        {
                            vm.LoginButtonEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restart uses a fixed 70000 timeout and waits 10000 ms before its first reconnect
        /// attempt.
        /// </summary>
        [RelayCommand]
        public async Task RestartCameraButtonPressed(Button btn)
        {
            var parent = ResolveParentWindow(btn);
            App.ModelServices.TIMEOUTERRORMS = 70000;
            var confirm = await Views.MessageBox.Show(parent, L("ViewModel.MaintenanceTabViewModel.Message.CameraRestartConfirm"), L("ViewModel.MaintenanceTabViewModel.Title.CameraRestart"), MessageBoxButtons.YesNo);
            // Only an explicit No cancels. Any other result from the message box goes ahead with
            // the restart.
            if (confirm == MessageBoxResult.No)
            {
                return;
            }

            // Unlike factory reset and firmware upload, this handler does not change IsUiEnabled.
            App.ModelServices.RestartingCamera = true;
            log.Info("Camera restart requested.");
            App.WindowManager.CloseLiveView();
            {
                var vm = GetMainWindowViewModel();
                if (vm is not null)
                {
                    vm.DeviceSettingsTabVm.StopOSDPreview();
                    vm.LiveViewButtonEnabled = false;
                }
            }

            SetMainWindowBusy(true);
            bool success = false;
            bool reconnected = false;

            try
            {
                bool restartSuccess;
                restartSuccess = await App.ModelServices.RestartCamera();
                // Copied into success so the finally block can tell a refused restart from one
                // that went through.
                success = restartSuccess;

                if (restartSuccess)
                {
                    await App.ModelServices.DisconnectCam();
                    App.ModelServices.IsCameraConnected = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).IsCameraConnected();
                    var message = L("ViewModel.MaintenanceTabViewModel.Status.CameraRestarting");
                    log.Info("Camera restarting...");
                    App.ModelServices.SetActionStatus("ViewModel.MaintenanceTabViewModel.Status.CameraRestarting");
                    // The return value is recorded for the finally block. The tab switch below
                    // runs whether or not the reconnect succeeded.
                    reconnected = await App.ModelServices.ReconnectCamera(initDelayMs: 10000);

                    await (App.WindowManager.MainView?.SwitchTabs(targetTabIndex: 0) ?? Task.CompletedTask);
                }
                else
                {
                    // The restart call returned false without throwing. The user gets an error
                    // box, and the finally block restores the login and live view buttons.
                    var message = L("ViewModel.MaintenanceTabViewModel.Message.CameraRestartFailed");
                    log.Error("Camera restart failed. Please check connection and retry.");
                    await Views.MessageBox.Show(parent, message, L("ViewModel.MaintenanceTabViewModel.Title.CameraRestartError"), MessageBoxButtons.Ok);
                }
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
                // The return inside a catch still runs the finally block, so the busy state and
                // the buttons are restored even after an exception.
                return;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent, L("ViewModel.MaintenanceTabViewModel.Title.CameraRestartError"));
                return;
            }
            finally
            {
                App.ModelServices.RestartingCamera = false;
                SetMainWindowBusy(false);
                var vm = GetMainWindowViewModel();
                if (vm is not null)
                {
                    // Same rule as the CGI firmware path: both buttons come back unless the
                    // restart and the reconnect both succeeded.
                    if (!success || !reconnected)
                    {
                        vm.LoginButtonEnabled = true;
                        vm.LiveViewButtonEnabled = true;
                    }
                    else
                    {
                        vm.LoginButtonEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Import and export of settings are handled in a separate window, so this tab only opens
        /// it.
        /// </summary>
        [RelayCommand]
        public void ImportExportButtonPressed()
        {
            App.WindowManager.OpenSettingsManagementWindow();
        }

        [RelayCommand]
        public async Task BrowseLogExportFileButtonPressedAsync(Button btn)
        {
            var window = ResolveParentWindow(btn);
            if (window is null) return;

            // A cancelled picker returns an empty list and the stored folder is left unchanged.
            var dir = await window.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions());
            if (dir.Count > 0)
            {
                var path = dir[0].TryGetLocalPath();
                if(!string.IsNullOrEmpty(path))
                {
                    ExportLogsFilepath = path;
                }
            }
        }

        /// <summary>
        /// Validates ExportLogsFilepath, then exports all camera log types for the current device
        /// ID on a worker thread. A success message is shown only after the UI has been unlocked.
        /// </summary>
        [RelayCommand]
        public async Task ExportLogsButtonPressedAsync(Button btn)
        {
            var msgBoxParent = ResolveParentWindow(btn);
            bool exportSuccess = false;

            try
            {
                IsUiEnabled = false;
                SetMainWindowBusy(true);
                {
                    var vm = GetMainWindowViewModel();
                    if (vm is not null)
                    {
                        vm.LiveViewButtonEnabled = false;
                    }
                }

                // A non-empty path without a directory part makes IsValidPathInput return false.
                // The export is then skipped silently and exportSuccess stays false, so no success
                // box appears.
                if (IsValidPathInput())
                {
                    // The device ID is read from the device-info tab's general settings held by
                    // the main window view model.
                    string devId = ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DevInfoTabVm.GeneralCamSettings.DeviceId;

                    // Task.Run moves the blocking export call off the UI thread. Only a NO_ERROR
                    // result counts as success, and any other error code leaves exportSuccess
                    // false with no message.
                    exportSuccess = await Task.Run(() => App.ModelServices.Model.ExportCameraLogs(devId, BeldaVo.IBeldaVo.ExportLogType.ALL) == BeldaVo.IBeldaVo.GeneralError.NO_ERROR);
                }
            }
            catch (BeldaVo.UserInputException ex)
            {
                await ShowErrorAsync(ex, msgBoxParent, L("Common.MessageBoxTitle.UserInputError"));
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException raised during the export is reported with the
                // directory-not-found title.
                log.Error(ex.Message);
                await ShowErrorAsync(ex, msgBoxParent, L("Common.MessageBoxTitle.DirectoryNotFound"));
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, msgBoxParent, L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, msgBoxParent, L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, msgBoxParent, L("Common.MessageBoxTitle.ExportSettingsError"));
            }
            finally
            {
                IsUiEnabled = true;
                SetMainWindowBusy(false);
                {
                    var vm = GetMainWindowViewModel();
                    if (vm is not null)
                    {
                        vm.LiveViewButtonEnabled = true;
                    }
                }

                // The success message is shown from inside finally, after the busy state and the
                // live view button have been restored.
                if (exportSuccess)
                {
                    var message = L("Common.Message.ExportedCameraSettings");
                    log.Info("Exported camera settings");
                    await Views.MessageBox.Show(msgBoxParent, message, L("Common.MessageBoxTitle.ExportSettingsSuccess"), Views.MessageBox.MessageBoxButtons.Ok);
                }
            }
        }

        /// <summary>
        /// Opens a fixed web page through OpenWebsite. Nothing is awaited, so the task completes
        /// synchronously.
        /// </summary>
        [RelayCommand]
        public async Task WebsiteUrlClicked()
        {
            var url = "https://www.camera-vendor.example/downloads";
            OpenWebsite(url);
        }

        /// <summary>
        /// Chooses between two firmware download pages using the third segment of the camera's
        /// software version.
        /// </summary>
        [RelayCommand]
        public async Task CameraFirmwareDownloadWebsiteUrlClicked()
        {
            const string g1FirmwareUrl = "https://assets.camera-vendor.example/firmware/camera-module-firmware/gen1-sensor/latest";
            const string g2FirmwareUrl = "https://assets.camera-vendor.example/firmware/camera-module-firmware/gen2-sensor/latest";
            // ResolveFirmwareUrl applies the same version check to any pair of links, which is why
            // it is reused for the manual below.
            var url = ResolveFirmwareUrl(g1FirmwareUrl, g2FirmwareUrl);
            OpenWebsite(url);
        }

        /// <summary>
        /// Opens one of two web interface manuals, chosen by the same version rule as the firmware
        /// download page.
        /// </summary>
        [RelayCommand]
        public async Task WebInterfaceManualWebsiteUrlClicked()
        {
            const string g1QuickStartGuideUrl = "https://assets.camera-vendor.example/docs/camera-resources/web-interface-manual/gen1-sensor-module-web-interface-manual-latest.pdf";
            const string g2QuickStartGuideUrl = "https://assets.camera-vendor.example/docs/camera-resources/web-interface-manual/gen2-sensor-module-web-interface-manual-latest.pdf";
            var url = ResolveFirmwareUrl(g1QuickStartGuideUrl, g2QuickStartGuideUrl);
            OpenWebsite(url);
        }

        /// <summary>
        /// Throws a UserInputException for an empty folder and otherwise reports whether the path
        /// has a directory part. For example, "/home/user/logs" gives "/home/user" and passes,
        /// while a root path makes GetDirectoryName return null and fails.
        /// </summary>
        private bool IsValidPathInput()
        {
            // An exact comparison with the empty string. A whitespace-only path passes this check
            // and is judged by the GetDirectoryName test below.
            if(ExportLogsFilepath == string.Empty)
                throw new BeldaVo.UserInputException(L("Common.Message.DirectoryExportRequired"));

            return !string.IsNullOrEmpty(Path.GetDirectoryName(ExportLogsFilepath));
        }

        /// <summary>
        /// Either throws or returns true, so callers only need the true branch. A missing path is
        /// reported through the UserInputException catch blocks.
        /// </summary>
        private bool IsFwUpdatePathUserInputValid()
        {
            if (string.IsNullOrEmpty(FwUpdatePath))
                throw new BeldaVo.UserInputException(L("ViewModel.MaintenanceTabViewModel.Validation.FirmwarePathMissing"));

            return true;
        }
        
        /// <summary>
        /// FirmwareUpdateButtonPressed calls this to choose its upload path.
        /// </summary>
        private async Task<bool> IsFwUpdateSupported()
        {
            return false;
        }
        
        /// <summary>
        /// It is async void, so callers cannot await it. A failure while starting the process is
        /// reported in a message box instead of being passed back to the caller.
        /// </summary>
        private async void OpenWebsite(string url)
        {
            try
            {
                // UseShellExecute = true hands the link to the operating system's default handler
                // instead of trying to run it as an executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // The error box is parented through ResolveParentWindow with no control, since
                // there is no button to resolve a window from.
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.Error"));
            }
        }

        /// <summary>
        /// Returns g1Url only when the third version segment equals "0804" (case-insensitive). For
        /// example, a version of "1.2.0804.5" gives "0804" and selects g1Url. An empty, short or
        /// different version selects g2Url.
        /// </summary>
        private string ResolveFirmwareUrl(string g1Url, string g2Url)
        {
            var segment = GetFirmwareThirdSegment();
            if (string.Equals(segment, "0804", StringComparison.OrdinalIgnoreCase))
            {
                return g1Url;
            }

            return g2Url;
        }

        private string GetFirmwareThirdSegment()
        {
            // The software version string comes from the device-info tab's general camera settings
            // on the main window view model.
            var raw = ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DevInfoTabVm.GeneralCamSettings.SoftWareInfo;
            if (string.IsNullOrWhiteSpace(raw))
            {
                return string.Empty;
            }

            // Empty pieces are dropped, so "1..2.0804" splits into "1", "2" and "0804" and the
            // third segment is still "0804".
            var parts = raw.Split('.', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3)
            {
                return string.Empty;
            }

            // Surrounding spaces are trimmed, so "1.2. 0804 .3" still yields "0804". A version
            // with fewer than three segments returns an empty string.
            return parts[2].Trim();
        }
    }
}
