/*
 * Backs the password-change dialog. The apply command validates the three entered passwords and
 * sends the change to the camera through App.ModelServices. On success it tells the user, raises
 * OnRequestClose, and then disconnects the camera if one is connected. While the command runs, the
 * main window view model has CameraActionRequested on and LoginButtonEnabled off, and the finally
 * block restores both whatever the outcome. Each caught exception type is logged and shown in a
 * message box with its own localized title.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Utilities;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Views;
using BeldaVo;
using System;
using System.Threading.Tasks;
using NLog;
using DrameTo.Localization;
using System.ComponentModel;

namespace DrameTo.ViewModels
{
    // Define the ChangePassword view model
    public partial class ChangePasswordWindowViewModel : ViewModelBase
    {
        private Logger log = LogManager.GetCurrentClassLogger();

        [ObservableProperty]
        private string currentPassword = string.Empty;

        [ObservableProperty]
        private string newPassword = string.Empty;

        [ObservableProperty]
        private string confirmNewPassword = string.Empty;

        [ObservableProperty]
        private string changePasswordResponseMessage = string.Empty;

        [ObservableProperty]
        private IBrush passwordResponseColor = Brushes.Red;

        /// <summary>
        /// Holds the result of the last ChangePassword call. Only true leads to the
        /// close-and-disconnect path; false and null both skip it.
        /// </summary>
        [ObservableProperty]
        private bool? pswdChangeSuccess = false;

        public ChangePasswordWindowViewModel()
        {
            // The subscription is weak, so the long-lived localization singleton does not keep
            // this dialog's view model alive.
            WeakEventHandlerManager.Subscribe<LocalizationManager, PropertyChangedEventArgs, ChangePasswordWindowViewModel>(LocalizationManager.Instance, nameof(LocalizationManager.PropertyChanged), LocalizationManagerOnPropertyChanged);
        }
        /// <summary>
        /// Raised after a successful change once the user dismisses the message box, so subscribers
        /// can close the dialog before the camera is disconnected.
        /// </summary>
        public event EventHandler? OnRequestClose;

        public string ApplyButtonTooltip => L("ViewModel.ChangePasswordWindowViewModel.Tooltip.ApplyButton");

        [RelayCommand]
        public async Task OnApplyPasswordClicked(Button btn)
        {
            // Falls back to the main window when the button's visual root is not a Window, so
            // every message box below has an owner.
            Window parent = btn.GetVisualRoot() as Window ?? App.WindowManager.MainView;
            try
            {
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).CameraActionRequested = true;
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).LoginButtonEnabled = false;

                // When this returns false, nothing is sent and no message is shown here; the
                // finally block still restores the main window flags.
                if (App.ModelServices.IsPasswordEntryValid(NewPassword, ConfirmNewPassword, CurrentPassword))
                {
                    log.Debug($"Applying new password to user \"{App.ModelServices.Login.Uname}\"...");
                    // Send the password change request
                    PswdChangeSuccess = await App.ModelServices.ChangePassword(CurrentPassword, NewPassword);

                    // The explicit comparison is needed because the property is a nullable bool.
                    if (PswdChangeSuccess == true)
                    {
                        string message = $"Successfully changed password.";
                        log.Warn(message);

                        await MessageBox.Show(parent, message + " Please login again with the new credentials.", L("Common.MessageBoxTitle.PasswordUpdate"), MessageBox.MessageBoxButtons.Ok);

                        // The dialog closes before the disconnect: the lost connection reopens the
                        // login dialog, which must not open over this modal one.
                        OnRequestClose?.Invoke(this, EventArgs.Empty);

                        // Disconnect camera (old credentials may no longer be valid)
                        if (App.ModelServices.IsCameraConnected)
                        {
                            // Closes the live view and stops the OSD preview before disconnecting.
                            // It then reads the connection state back from the main view model
                            // instead of assuming it is now false.
                            App.WindowManager.CloseLiveView();
                            ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DeviceSettingsTabVm.StopOSDPreview();
                            await App.ModelServices.DisconnectCam();
                            App.ModelServices.IsCameraConnected = await ((MainWindowViewModel)App.WindowManager.MainView.DataContext).IsCameraConnected();
                        }
                    }
                }
            }
            catch (UserInputException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.UserInputError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.ConnectionError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (ChangePasswordException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.ChangePasswordError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (Exception ex)
            {
                // Catches anything not matched above and shows it under the general error title;
                // the finally block still runs afterwards.
                log.Error(ex.Message);
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.GeneralError"), MessageBox.MessageBoxButtons.Ok);
            }
            finally
            {
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).CameraActionRequested = false;
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).LoginButtonEnabled = true;
            }
        }

        /// <summary>
        /// Only a change of CurrentCulture matters, because the tooltip text is looked up again
        /// through L each time it is read.
        /// </summary>
        private void LocalizationManagerOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // React to culture changes
            if (e.PropertyName == nameof(LocalizationManager.CurrentCulture))
            {
                OnPropertyChanged(nameof(ApplyButtonTooltip));
            }
        }
    }
}
