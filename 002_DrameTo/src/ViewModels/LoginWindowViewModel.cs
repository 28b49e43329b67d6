/*
 * Drives the login dialog: it validates the entered login settings in a fixed order, connects to
 * the camera on the control port and, on success, disables the main window's login button and
 * raises OnRequestClose. A validation failure surfaces as LoginException and a failed connect as
 * FailedToCommunicateException. These and any other exception are logged and shown in a "Login
 * Error" message box. IsLoggingIn is held true for the whole attempt and, together with
 * IsConnected, drives IsLoginEnabled.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Models;
using DrameTo.Views;
using NLog;
using BeldaVo;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DrameTo.ViewModels
{
    public partial class LoginWindowViewModel : ViewModelBase
    {
        private Logger log = LogManager.GetCurrentClassLogger();

        [ObservableProperty]
        private string loginWindowTitle = "User Login";

        /// <summary>
        /// both flags feed IsLoginEnabled, so a change to either re-notifies it.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(IsLoginEnabled))]
        private bool isLoggingIn;

        [ObservableProperty, NotifyPropertyChangedFor(nameof(IsLoginEnabled))]
        private bool isConnected;

        [ObservableProperty]
        private CameraServices modelServices;
        /// <summary>
        /// raised only after IsCameraConnected is true.
        /// </summary>
        public event EventHandler? OnRequestClose;

        public LoginWindowViewModel()
        {
            ModelServices = App.ModelServices;
        }

        public bool IsLoginEnabled => IsUserLoginPermitted();

        /// <summary>
        /// true only when not yet connected and no attempt is running.
        /// </summary>
        public bool IsUserLoginPermitted()
        {
            if (IsConnected)
            {
                return false;
            }

            return !IsLoggingIn;
        }

        public bool IsIpValid(string ip)
        {
            return false;
        }

        [RelayCommand]
        public async Task ConnectButtonPressed()
        {
            // presses are ignored once connected.
            if (IsConnected)
            {
                return;
            }

            // set before the try so the finally always clears it, re-enabling login even after a
            // failure.
            IsLoggingIn = true;

            try
            {
                // this returns true or throws LoginException, so a false result never skips the
                // connect.
                if (IsUserLoginInputValid(App.ModelServices.Login))
                {
                    ushort controlSettingsPort;

                    // the parse result is discarded because IsUserLoginInputValid has already
                    // rejected ports that don't parse.
                    _ = ushort.TryParse(App.ModelServices.Login.Cport, out controlSettingsPort);

                    App.ModelServices.IsCameraConnected = await App.ModelServices.Connect(controlSettingsPort);

                    // a failed connect is not treated as an error while an import is in progress.
                    if (!App.ModelServices.IsCameraConnected && !App.ModelServices.ImportInProgress)
                    {
                        throw new FailedToCommunicateException("Failed to login to the camera. Check login credentials and power and cable connections.");
                    }
                }
            }
            catch (LoginException ex)
            {
                log.Error("Failed to login: " + ex.Message);
                await MessageBox.Show(App.WindowManager.LoginWindow, ex.Message, "Login Error", MessageBox.MessageBoxButtons.Ok);
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error("Failed to communicate on login: " + ex.Message);
                await MessageBox.Show(App.WindowManager.LoginWindow, ex.Message, "Login Error", MessageBox.MessageBoxButtons.Ok);
            }
            catch (Exception ex)
            {
                log.Error("Failed on login: " + ex.Message);
                await MessageBox.Show(App.WindowManager.LoginWindow, ex.Message, "Login Error", MessageBox.MessageBoxButtons.Ok);
            }
            finally
            {
                IsLoggingIn = false;
            }

            // checked after the finally, so IsLoggingIn is already false when the window is asked
            // to close.
            if (App.ModelServices.IsCameraConnected)
            {
                MainWindowViewModel main = (MainWindowViewModel)App.WindowManager.MainView.DataContext!;
                main.LoginButtonEnabled = false;

                OnRequestClose?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// checks run in the order IP, username, password, control port; the first failure throws
        /// with its own message, and reaching the end returns true.
        /// </summary>
        private bool IsUserLoginInputValid(LoginSettings loginSettings)
        {
            string resultString = string.Empty;

            if (loginSettings.HasErrors)
            {
                foreach (var entityErrors in loginSettings.GetAllErrors())
                {
                    foreach (var error in entityErrors)
                    {
                        resultString = resultString + error.ErrorMessage + "\n";
                    }
                }
            }

            var regex = new Regex(@"^(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            var result = regex.IsMatch(loginSettings.Ip);

            if (result == false)
            {
                resultString = "Invalid IP Address entered.\nPlease enter a valid IP (e.g. 192.168.0.120).";
                throw new LoginException(resultString);
            }

            if (String.IsNullOrEmpty(loginSettings.Uname))
            {
                resultString = "Username not entered.";
                throw new LoginException(resultString);
            }

            if (String.IsNullOrEmpty(loginSettings.Pswd))
            {
                resultString = "Password not entered.";
                throw new LoginException(resultString);
            }

            // the port must fit a ushort; e.g. 30001 passes and 70000 fails.
            if (!ushort.TryParse(App.ModelServices.Login.Cport, out _))
            {
                resultString = "Invalid control port entered.\nPlease enter a valid port (e.g. 30001).";
                throw new LoginException(resultString);
            }

            return true;
        }
    }
}
