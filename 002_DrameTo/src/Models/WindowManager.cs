/*
 * Keeps one shared instance that opens, tracks and closes the application's secondary windows,
 * with one field per window kind. A field is non-null while its window is open, and the open
 * methods use it as a guard against a second copy. Most dialogs get a fresh view model and are
 * shown modally over MainView, with a Closed handler that clears the field. Most also clear the
 * field from a view model close request. SetMainWindow must run before any dialog opens, because
 * MainView is the dialog owner and several paths cast its DataContext to MainWindowViewModel. The
 * settings management window cancels its own Closing so it can ask the user first when an import
 * is running.
 */
using DrameTo.ViewModels;
using DrameTo.Views;
using BeldaVo;
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using Avalonia.Input;
using Avalonia.Controls;
using BraneTia;
using System.Security;
using DrameTo.Localization;

namespace DrameTo.Models
{
    public partial class WindowManager : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        static WindowManager instance;
        public static WindowManager Instance
        {
            get
            {
                // Created on the first read of Instance, with no locking.
                return instance ?? (instance = new WindowManager());
            }
        }

        /// <summary>
        /// Each window field below stays null except while its window is open.
        /// </summary>
        private LoginWindow loginWindow = null;
        public LoginWindow LoginWindow => loginWindow;

        private LiveViewWindow liveView = null;
        public LiveViewWindow LiveView => liveView;

        private ProgressBarWindow progressWindow;
        public ProgressBarWindow ProgressWindow => progressWindow;

        private ChangePasswordWindow changePswdWindow = null;
        public ChangePasswordWindow ChangePswdWindow => changePswdWindow;

        
        private ModifyUserWindow modifyUserWindow = null;
        public ModifyUserWindow ModifyUserWindow => modifyUserWindow;

        
        private AddUserWindow addUserWindow = null;
        public AddUserWindow AddUserWindow => addUserWindow;


        private SettingsManagementWindow settingsManagementWindow = null;
        public SettingsManagementWindow SettingsManagementWindow => settingsManagementWindow;


        private AdvancedOSDSettingsWindow advancedOsdSettingsWindow = null;
        public AdvancedOSDSettingsWindow AdvancedOSDSettingsWindow => advancedOsdSettingsWindow;

        private ImportSettingsOptionsWindow importSettingsOptionsWindow = null;
        public ImportSettingsOptionsWindow ImportSettingsOptionsWindow => importSettingsOptionsWindow;

        
        private IpFilterRuleWindow ipFilterRuleWindow = null;
        public IpFilterRuleWindow IpFilterRuleWindow => ipFilterRuleWindow;

        private ModifyPortMappingItemWindow modifyPortMappingItemWindow = null;
        public ModifyPortMappingItemWindow ModifyPortMappingItemWindow => modifyPortMappingItemWindow;

        /// <summary>
        /// The CommunityToolkit generator turns this field into a MainView property that raises
        /// change notifications.
        /// </summary>
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        MainWindow mainView;

        public void OpenModifyPortMapItemWindow(PortMappingSettings.PortMappingItem item)
        {
            if (modifyPortMappingItemWindow != null)
            {
                return;
            }
            modifyPortMappingItemWindow = new ModifyPortMappingItemWindow
            {
                DataContext = new ModifyPortMappingItemWindowViewModel(item)
            };

            // Set callback method to close the window.
            ((ModifyPortMappingItemWindowViewModel)modifyPortMappingItemWindow.DataContext).OnRequestClose += (s, e) =>
            {
                // The close request both closes the window and clears the field. The Closed
                // handler clears it as well, so either path leaves it null.
                modifyPortMappingItemWindow.Close();
                modifyPortMappingItemWindow = null;
            };

            // The task from ShowDialog is not awaited, so this method returns while the dialog is
            // still open.
            modifyPortMappingItemWindow.ShowDialog(MainView);
            modifyPortMappingItemWindow.Closed += ModifyPortMappingItemWindow_Closed;
        }

        public void CloseModifyPortMapItemWindow()
        {
            if (modifyPortMappingItemWindow != null)
            {
                modifyPortMappingItemWindow.Close();
                modifyPortMappingItemWindow = null;
            }
        }

        /// <summary>
        /// Editing a rule and adding one share the ipFilterRuleWindow field, so only one rule
        /// window can be open at a time, whichever kind it is.
        /// </summary>
        public void OpenModifyIpFilterRuleWindow(IpFilterSettings settings, IpFilterSettings.IpFilterItem item)
        {
            if(ipFilterRuleWindow != null)
            {
                return;
            }
            ipFilterRuleWindow = new IpFilterRuleWindow
            {
                DataContext = new IpFilterRuleWindowViewModel(settings, item)
            };
            ((IpFilterRuleWindowViewModel)ipFilterRuleWindow.DataContext).OnRequestClose += (s, e) =>
            {
                ipFilterRuleWindow.Close();
                ipFilterRuleWindow = null;
            };
            ipFilterRuleWindow.ShowDialog(MainView);
            ipFilterRuleWindow.Closed += ModifyIpFilterRuleWindow_Closed;
        }

        public void CloseModifyIpFilterRuleWindow()
        {
            if (ipFilterRuleWindow != null)
            {
                ipFilterRuleWindow.Close();
                ipFilterRuleWindow = null;
            }
        }
        public void OpenNewIpFilterRuleWindow(IpFilterSettings settings)
        {
            if (ipFilterRuleWindow != null)
            {
                return;
            }
            // Uses the view model constructor that takes only the settings, unlike the edit path,
            // which also passes an existing item.
            ipFilterRuleWindow = new IpFilterRuleWindow
            {
                DataContext = new IpFilterRuleWindowViewModel(settings)
            };
            ((IpFilterRuleWindowViewModel)ipFilterRuleWindow.DataContext).OnRequestClose += (s, e) =>
            {
                ipFilterRuleWindow.Close();
                ipFilterRuleWindow = null;
            };
            ipFilterRuleWindow.ShowDialog(MainView);
            ipFilterRuleWindow.Closed += NewIpFilterRuleWindow_Closed;
        }

        public void CloseNewIpFilterRuleWindow()
        {
            if (ipFilterRuleWindow != null)
            {
                ipFilterRuleWindow.Close();
                ipFilterRuleWindow = null;
            }
        }

        public void OpenImportSettingsOptionsWindow()
        {
            if(importSettingsOptionsWindow != null)
            {
                return;
            }
            // The options dialog shares the settings management view model, so both windows work
            // on the same state. This requires the settings management window to be open, because
            // its DataContext and the window itself are used here.
            importSettingsOptionsWindow = new ImportSettingsOptionsWindow
            {
                DataContext = settingsManagementWindow.DataContext
            };
            // Owned by the settings management window rather than MainView, so it sits modal over
            // that dialog.
            importSettingsOptionsWindow.ShowDialog(settingsManagementWindow);
            importSettingsOptionsWindow.Closed += ImportSettingsOptionsWindow_Closed;
        }

        public void CloseImportSettingsOptionsWindow()
        {
            if(importSettingsOptionsWindow != null)
            {
                importSettingsOptionsWindow.Close();
                importSettingsOptionsWindow = null;
            }
        }

        public void SetMainWindow(MainWindow window)
        {
            // Assigning through the generated property raises a change notification for MainView.
            MainView = window;
        }

        public void OpenAdvancedOsdWindow()
        {
            if (advancedOsdSettingsWindow != null)
            {
                return;
            }
            // Edits DeviceSettingsTabVm from the main view model directly.
            // AdvancedOSDSettingsWindow_Closed then calls UpdateOsdOverlays on that same object.
            advancedOsdSettingsWindow = new AdvancedOSDSettingsWindow
            {
                DataContext = ((MainWindowViewModel)MainView.DataContext).DeviceSettingsTabVm
            };
            advancedOsdSettingsWindow.ShowDialog(MainView);
            advancedOsdSettingsWindow.Closed += AdvancedOSDSettingsWindow_Closed;
        }

        public void CloseAdvancedOsdWindow()
        {
            if (advancedOsdSettingsWindow != null)
            {
                advancedOsdSettingsWindow.Close();
                advancedOsdSettingsWindow = null;
            }
        }

        public void OpenLoginWindow()
        {
            if (loginWindow != null)
            {
                return;
            }

            loginWindow = new LoginWindow();
            loginWindow.DataContext = new LoginWindowViewModel();

            // Set callback method to close the window.
            ((LoginWindowViewModel)loginWindow.DataContext).OnRequestClose += (s, e) =>
            {
                // A close request from the view model closes the window, clears the field,
                // re-enables the main window and disables its login button. LoginWindow_Closed
                // also clears the field and sets that button back to enabled.
                loginWindow?.Close();
                loginWindow = null;
                MainView.IsEnabled = true;
                ((MainWindowViewModel)MainView.DataContext).LoginButtonEnabled = false;
            };

            // The stored login password is cleared before the dialog appears, so each login starts
            // with an empty password.
            App.ModelServices.Login.Pswd = string.Empty;
            loginWindow.ShowDialog(MainView);
            loginWindow.Closed += LoginWindow_Closed;        
        }

        public void EnableMainWindow()
        {
            // When a dialog is closed, re-enable disabled main window
            MainView.IsEnabled = true;
        }

        public void OpenLiveViewWindow()
        {
            // Only one live view can exist. A second call while it is open does nothing.
            if (liveView == null)
            {
                liveView = new LiveViewWindow
                {
                    DataContext = new LiveViewWindowViewModel(L("Model.WindowManager.LIVE_VIEW_WINDOW"))
                };
                // Shown modeless with Show, not ShowDialog, so the main window stays usable. Its
                // live view button is disabled until LiveView_Closed enables it again.
                liveView.Show();
                liveView.Closing += LiveView_Closing;
                liveView.Closed += LiveView_Closed;
                if (MainView?.DataContext is MainWindowViewModel mainVm)
                {
                    mainVm.LiveViewButtonEnabled = false;
                }

            }
        }

        public void CloseLiveView()
        {
            if (liveView != null)
            {
                liveView.Close();
                liveView = null;
            }
        }

        /// <summary>
        /// No Closed handler is attached here. The field is cleared only by the view model close
        /// request or by CloseProgressBarWindow.
        /// </summary>
        public void OpenProgressBarWindow(string title, string taskName, double min, double max)
        {
            if (progressWindow != null)
            {
                return;
            }

            progressWindow = new ProgressBarWindow
            {
                DataContext = new ProgressBarWindowViewModel(title, taskName, min, max)
            };

            // Set callback method to close the window.
            ((ProgressBarWindowViewModel)progressWindow.DataContext).OnRequestClose += (s, e) =>
            {
                progressWindow?.Close();
                progressWindow = null;
            };

            progressWindow.ShowDialog(MainView);
        }

        public void UpdateProgressWindow(double newValue)
        {
            // Calls made while no progress window is open are ignored.
            if (progressWindow == null)
            {
                return;
            }
            ((ProgressBarWindowViewModel)progressWindow.DataContext).ProgressVal = newValue;
        }

        public void CloseProgressBarWindow()
        {
            if (progressWindow != null)
            {
                progressWindow.Close();
                progressWindow = null;
            }
        }

        public void OpenChangePswdWindow()
        {
            if (changePswdWindow != null)
            {
                return;
            }

            changePswdWindow = new ChangePasswordWindow
            {
                DataContext = new ChangePasswordWindowViewModel()
            };

            // Set callback method to close the window.
            ((ChangePasswordWindowViewModel)changePswdWindow.DataContext).OnRequestClose += (s, e) =>
            {
                changePswdWindow?.Close();
                changePswdWindow = null;
            };
            changePswdWindow.ShowDialog(MainView);
            changePswdWindow.Closed += ChangePswdWindow_Closed;
        }

        public void CloseChangePswdWindow()
        {
            if (changePswdWindow != null)
            {
                changePswdWindow.Close();
                changePswdWindow = null;
            }
        }

        /// <summary>
        /// The view model receives the user list and the name of the user to edit.
        /// </summary>
        public void OpenModifyUserWindow(List<UserPrivilegeSettings.User> userList, string username)
        {
            if (modifyUserWindow != null)
            {
                return;
            }

            modifyUserWindow = new ModifyUserWindow
            {
                DataContext = new ModifyUserWindowViewModel(userList, username)
            };

            // Set callback method to close the window.
            ((ModifyUserWindowViewModel)modifyUserWindow.DataContext).OnRequestClose += (s, e) =>
            {
                modifyUserWindow.Close();
                modifyUserWindow = null;
            };
            modifyUserWindow.ShowDialog(MainView);
            modifyUserWindow.Closed += ModifyUserWindow_Closed;
        }

        public void CloseModifyUserWindow()
        {
            if (modifyUserWindow != null)
            {
                modifyUserWindow.Close();
                modifyUserWindow = null;
            }
        }

        public void OpenAddUserWindow()
        {
            if(addUserWindow != null)
            {
                return;
            }

            addUserWindow = new AddUserWindow
            {
                DataContext = new AddUserWindowViewModel()
            };

            // Set callback method to close the window.
            ((AddUserWindowViewModel)addUserWindow.DataContext).OnRequestClose += (s, e) =>
            {
                addUserWindow.Close();
                addUserWindow = null;
            };
            addUserWindow.ShowDialog(MainView);
            addUserWindow.Closed += AddUserWindow_Closed;
        }

        public void CloseAddUserWindow()
        {
            if (addUserWindow != null)
            {
                addUserWindow.Close();
                addUserWindow = null;
            }
        }

        /// <summary>
        /// The settings window is not guarded by a simple null check on close. Both closing paths
        /// go through SettingsManagementWindow_Closing, which can keep it open.
        /// </summary>
        public void OpenSettingsManagementWindow()
        {
            if (settingsManagementWindow != null)
            {
                return;
            }

            settingsManagementWindow = new SettingsManagementWindow
            {
                DataContext = new SettingsManagementWindowViewModel()
            };

            // Set callback method to close the window.
            // The field is cleared by the Closed handler, so it stays set while a close is
            // cancelled to ask about a running import.
            ((SettingsManagementWindowViewModel)settingsManagementWindow.DataContext).OnRequestClose += (s, e) =>
            {
                // Only Close is called here. The Closing handler may cancel it, and
                // SettingsManagementWindow_Closed clears the field once the window really closes.
                settingsManagementWindow.Close();
            };

            settingsManagementWindow.ShowDialog(MainView);
            settingsManagementWindow.Closed += SettingsManagementWindow_Closed;

            // Handle a request to close the window.
            settingsManagementWindow.Closing += SettingsManagementWindow_Closing;
        }

        /// <summary>
        /// The field is not nulled here, because the close can be cancelled by the Closing handler.
        /// </summary>
        public void CloseSettingsManagementWindow()
        {
            if (settingsManagementWindow != null)
            {
                settingsManagementWindow.Close();
            }
        }

        /// <summary>
        /// Short helper for localized strings. A missing key comes back as "!key!".
        /// </summary>
        private static string L(string key) => LocalizationManager.Instance[key];

        private void ModifyPortMappingItemWindow_Closed(object sender, EventArgs e)
        {
            modifyPortMappingItemWindow = null;
        }

        private void ModifyIpFilterRuleWindow_Closed(object sender, EventArgs e)
        {
            ipFilterRuleWindow = null;
        }

        private void NewIpFilterRuleWindow_Closed(object sender, EventArgs e)
        {
            ipFilterRuleWindow = null;
        }

        private void ImportSettingsOptionsWindow_Closed(object sender, EventArgs e)
        {
            importSettingsOptionsWindow = null;
        }

        private void AdvancedOSDSettingsWindow_Closed(object sender, EventArgs e)
        {
            ((MainWindowViewModel)MainView.DataContext).DeviceSettingsTabVm.UpdateOsdOverlays();
            advancedOsdSettingsWindow = null;
        }

        private void LoginWindow_Closed(object sender, EventArgs e)
        {
            // Clears the field even when the window was closed directly rather than through the
            // view model, and then enables the main window's login button.
            loginWindow = null;
            ((MainWindowViewModel)MainView.DataContext).LoginButtonEnabled = true;
        }

        private void LiveView_Closing(object sender, CancelEventArgs e)
        {
            if (sender is LiveViewWindow l)
            {
                // The stream is stopped while the window is closing, before it is destroyed:
                // KillCamera disconnects and destroys the pipeline and stops the status timer.
                l.VideoHost.KillCamera();
            }
        }

        private void LiveView_Closed(object sender, EventArgs e)
        {
            if (sender is LiveViewWindow l)
            {
                // Detaches the view model from the closed window before the field is cleared and
                // the main window's live view button is enabled again.
                l.DataContext = null;
            }

            liveView = null;

            if (MainView?.DataContext is MainWindowViewModel mainVm)
            {
                mainVm.LiveViewButtonEnabled = true;
            }
        }

        private void ChangePswdWindow_Closed(object sender, EventArgs e)
        {
            changePswdWindow = null;
        }

        private void ModifyUserWindow_Closed(object sender, EventArgs e)
        {
            modifyUserWindow = null;
        }

        private void AddUserWindow_Closed(object sender, EventArgs e)
        {
            addUserWindow = null;
        }

        private async void SettingsManagementWindow_Closing(object? sender, CancelEventArgs e)
        {
            // Cancel is set before anything else because this async handler returns to the caller
            // at its first await, and the window reads Cancel at that point. A value written after
            // the await has no effect on this close.
            e.Cancel = true;

            // The confirmation box is owned by the settings window itself, or by MainView if that
            // field is null.
            Window? parentWindow = (Window?)settingsManagementWindow ?? MainView ?? throw new InvalidOperationException("No window available for settings management.");

            // If the SETTINGS IMPORT process is active, confirm the close request from the user.
            if (((MainWindowViewModel)MainView.DataContext).IsImportingSettings)
            {
                string message = L("Model.WindowManager.SETTINGS_IMPORT_IS_IN_PROGRESS_DO_YOU_WISH_TO_INTERRUPT_AND_ABORT");
                var result = await MessageBox.Show(parentWindow, message, L("Model.WindowManager.IMPORT_ABORT_WARNING"), MessageBox.MessageBoxButtons.YesNo);
                if (result == MessageBox.MessageBoxResult.Yes)
                {
                    // User confirmed the request to abort the import process.  Leave it to the SettingsManagementViewModel to disable input & close the window.
                    ((SettingsManagementWindowViewModel)settingsManagementWindow.DataContext).UserRequestedAbort = true;
                    ((SettingsManagementWindowViewModel)settingsManagementWindow.DataContext).ImportSettingsStatus = L("Model.WindowManager.ABORTING_IMPORT_PROCESS");
                    // Blocks pointer input to the window while the abort is in progress. The close
                    // stays cancelled, and the view model closes the window later. If the user
                    // answers No, nothing changes and the window stays open.
                    settingsManagementWindow.IsHitTestVisible = false;
                }
            }
            else
            {
                // When no import is running no await has happened, so clearing Cancel here still
                // reaches the window synchronously and the close goes ahead.
                e.Cancel = false;
            }
        }


        private void SettingsManagementWindow_Closed(object sender, EventArgs e)
        {
            // This is the only place the settings window field is cleared, so it stays set through
            // any close that Closing has cancelled.
            settingsManagementWindow = null;
        }
    }
}
