/*
 * View model for the user settings tab. It loads the current user and the user privilege list from
 * the model service on the thread pool. Every assignment of UserPrivilegeSettings triggers the
 * generated change hook, which rebuilds the Users rows and the import/export flag. The modify,
 * delete, add and import commands refetch the list first, so they act on the camera's current
 * users. Model errors are logged and shown in a message box titled by error kind. An
 * empty-response error is shown but still counts as success. Import deletes every listed user,
 * adds the deduplicated imported list and then refetches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Models;
using DrameTo.Views;
using NLog;
using BeldaVo;

namespace DrameTo.ViewModels
{
    public partial class UserSettingsTabViewModel : ViewModelBase
    {
        Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each tooltip is looked up through L on every read, so the blank-name change raised by
        /// the base on a culture change refreshes it.
        /// </summary>
        public string EditUserButtonTooltip => L("ViewModel.UserSettingsTabViewModel.Tooltip.EditUser");
        public string ViewUserButtonTooltip => L("ViewModel.UserSettingsTabViewModel.Tooltip.ViewUser");
        public string DeleteUserButtonTooltip => L("ViewModel.UserSettingsTabViewModel.Tooltip.DeleteUser");
        /// <summary>
        /// Rows bound to the users grid. UpdateUsers clears and refills them, never replacing the
        /// collection itself.
        /// </summary>
        [ObservableProperty] ObservableCollection<UserLineItem> users = new();
        [ObservableProperty] private UserPrivilegeSettings userPrivilegeSettings = new();
        [ObservableProperty] private UserPrivilegeSettings.User currentUser = new();

        public UserSettingsTabViewModel()
        {
            // Sets the list on the existing settings object instead of assigning a new one, so the
            // change hook does not run and Users stays empty until the first fetch or clear.
            UserPrivilegeSettings.UserList = new List<UserPrivilegeSettings.User>();
        }

        public void UpdateUiPrivileges()
        {
            // Only the login name "admin" enables import/export. Nothing changes while the
            // maintenance tab view model is not yet created.
            if (((MainWindowViewModel)App.WindowManager.MainView.DataContext!).MaintenanceTabVm != null)
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).MaintenanceTabVm.IsImportExportEnabled = App.ModelServices.Login.Uname == "admin";
        }

        /// <summary>
        /// Runs when UserPrivilegeSettings is assigned a different value. It rebuilds the grid rows
        /// first, then the privilege flag.
        /// </summary>
        partial void OnUserPrivilegeSettingsChanged(UserPrivilegeSettings value)
        {
            UpdateUsers();
            UpdateUiPrivileges();
        }

        public void UpdateUsersGrid()
        {
            // Raises PropertyChanged under the name "UsersDataGrid", so any binding to that name
            // re-reads its value.
            OnPropertyChanged("UsersDataGrid");
        }

        [RelayCommand]
        public void ChangePasswordButtonClicked()
        {
            App.WindowManager.OpenChangePswdWindow();
        }

        /// <summary>
        /// The list is not fetched when the current-user fetch reports failure. The result is true
        /// only when both fetches succeed, and an empty response counts as success.
        /// </summary>
        public async Task<bool> FetchUserPrivilegeSettingsAsync()
        {
            if (!await FetchCurrentUserAsync()) return false;

            return await FetchUserPrivilegeListAsync();
        }

        public async Task<bool> FetchCurrentUserAsync()
        {
            var success = false;
            var emptyResponse = false;
            string? emptyResponseMessage = null;

            // With no control given, this resolves to the main window, or null when it is not
            // open.
            var parent = ResolveParentWindow(null);

            // Any exception thrown while an error dialog is shown is swallowed by the outer empty
            // catch. In that case the method returns whatever success held at that point.
            try
            {
                log.Info("Fetching user settings...");

                try
                {
                    // The model call runs on the thread pool. CurrentUser is assigned after the
                    // await, on the caller's context.
                    CurrentUser = await Task.Run(() => App.ModelServices.Model.GetCurrentUser());
                    success = true;
                }
                catch (DalsanixException ex) when (IsEmptyResponseException(ex))
                {
                    emptyResponse = true;
                    emptyResponseMessage = ex.Message;
                    log.Warn(ex.Message);
                }
                catch (DalsanixException ex)
                {
                    log.Error(ex.Message);

                    // Every other failure leaves success false, so FetchUserPrivilegeSettingsAsync
                    // skips the list fetch.
                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.CameraError"));
                }
                catch (FailedToCommunicateException ex)
                {
                    log.Error(ex.Message);

                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);

                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.GeneralError"));
                }

                if (emptyResponse)
                {
                    // The dialog is shown, but success becomes true, so the caller still goes on
                    // to fetch the privilege list.
                    await ShowErrorAsync(new DalsanixException(emptyResponseMessage ?? "Current user returned an empty response."), parent, L("Common.MessageBoxTitle.CameraError"));
                    success = true;
                }
            }
            catch (Exception)
            {
            }

            return success;
        }

        public async Task<bool> FetchUserPrivilegeListAsync()
        {
            var success = false;
            var emptyResponse = false;
            string? emptyResponseMessage = null;

            var parent = ResolveParentWindow(null);

            try
            {
                // Only the empty-response case is caught in here. Other exceptions from the fetch,
                // or from the dialog below, go to the outer catches and leave success false.
                try
                {
                    // The assignment fires OnUserPrivilegeSettingsChanged, which rebuilds the grid
                    // rows and the privilege flag.
                    UserPrivilegeSettings = await Task.Run(() => App.ModelServices.Model.GetUserPrivilegeSettings());
                    success = true;
                }
                catch (DalsanixException ex) when (IsEmptyResponseException(ex))
                {
                    emptyResponse = true;
                    emptyResponseMessage ??= ex.Message;
                    log.Warn(ex.Message);
                }

                if (emptyResponse)
                {
                    await ShowErrorAsync(new DalsanixException(emptyResponseMessage ?? "User privilege settings returned an empty response."), parent, L("Common.MessageBoxTitle.CameraError"));
                    success = true;
                }
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error(ex.Message);

                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (DalsanixException ex)
            {
                log.Error(ex.Message);

                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);

                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.GeneralError"));
            }

            return success;
        }

        public void ClearUserPrivilegeSettings()
        {
            // Assigning a new object fires the change hook, so the grid shrinks to the single
            // built-in admin row.
            UserPrivilegeSettings = new UserPrivilegeSettings
            {
                UserList = new List<UserPrivilegeSettings.User>()
            };
        }

        [RelayCommand]
        public async Task ModifyUserButtonPressedAsync(UserLineItem userMember)
        {
            // The fetch result is ignored. The window opens with whatever list is held afterwards.
            await FetchUserPrivilegeSettingsAsync();

            if (userMember.Groups == "SuperAdmin")
            {
                App.WindowManager.OpenModifyUserWindow(UserPrivilegeSettings.UserList, userMember.Username);
            }
            else
            {
                // First throws InvalidOperationException when no entry has that name, so for
                // non-SuperAdmin rows the window opens only if the user is still in the refetched
                // list.
                var userIndex = UserPrivilegeSettings.UserList.Select((item, i) => new {Item = item, Index = i})
                    .First(x => x.Item.UserName == userMember.Username).Index;

                App.WindowManager.OpenModifyUserWindow(UserPrivilegeSettings.UserList, userMember.Username);
            }
        }

        /// <summary>
        /// The user is looked up by name in the list refetched after the confirmation; First throws,
        /// and the error is shown, if the user is no longer in it.
        /// </summary>
        [RelayCommand]
        public async Task DeleteUserButtonPressedAsync(UserLineItem userMember)
        {
            var parent = ResolveParentWindow(null);
            var message = $"Are you sure you wish to delete the user \"{userMember.Username}\"?";

            // Nothing is fetched or deleted unless the user answers Yes.
            if (await MessageBox.Show(parent, message, "Delete User Confirmation",
                    MessageBox.MessageBoxButtons.YesNo) == MessageBox.MessageBoxResult.Yes)
            {
                await FetchUserPrivilegeSettingsAsync();

                // SuperAdmin rows, including the fixed admin row, are never deleted, although the
                // list has already been refetched by this point.
                if (userMember.Groups == "SuperAdmin") return;

                try
                {
                    var userIndex = UserPrivilegeSettings.UserList.Select((item, i) => new {Item = item, Index = i})
                        .First(x => x.Item.UserName == userMember.Username).Index;

                    // A return value of 0 counts as deleted. Any other value shows nothing and
                    // leaves the list as it was.
                    if (await Task.Run(() =>
                            App.ModelServices.Model.DeleteUser(UserPrivilegeSettings.UserList[userIndex]) == 0))
                    {
                        // This refetch reassigns the settings, so the deleted row drops out of the
                        // grid.
                        await FetchUserPrivilegeSettingsAsync();

                        // The formatted text is used for the log and the message box. The status
                        // bar gets the key and arguments and formats them itself.
                        var actionResult = string.Format(System.Globalization.CultureInfo.CurrentUICulture, L("ViewModel.UserSettingsTabViewModel.Status.DeletedUserFormat"), userMember.Username);
                        UpdateActionStatusText("ViewModel.UserSettingsTabViewModel.Status.DeletedUserFormat", userMember.Username);
                        log.Info(actionResult);

                        await MessageBox.Show(parent, actionResult, "Delete User Success", MessageBox.MessageBoxButtons.Ok);
                    }
                }
                catch (FailedToCommunicateException ex)
                {
                    log.Error(ex.Message);

                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
                    return;
                }
                catch (DalsanixException ex)
                {
                    log.Error(ex.Message);

                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.CameraError"));
                    return;
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);

                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.GeneralError"));
                    return;
                }
            }
        }

        [RelayCommand]
        public async Task AddNewUserButtonPressedAsync()
        {
            await FetchUserPrivilegeSettingsAsync();
            App.WindowManager.OpenAddUserWindow();
        }

        public async Task<bool> ImportUserSettings(UserPrivilegeSettings settings)
        {
            log.Debug("Importing user settings...");
            // Null settings return false before any model call or dialog.
            if (settings is null) return false;

            var success = false;
            // Errors are shown over the settings management window when it is open, otherwise over
            // the main window.
            var parent = (Avalonia.Controls.Window?)App.WindowManager.SettingsManagementWindow ?? App.WindowManager.MainView;

            try
            {
                var updateSettings = true;

                // The camera's own list decides what is deleted, not the one cached at the last
                // fetch; the imported users are added whether or not there was any to delete.
                await FetchUserPrivilegeSettingsAsync();
                // The import stops with false and no dialog when the fetch left no list.
                if (UserPrivilegeSettings.UserList == null) return false;

                if (UserPrivilegeSettings.UserList.Count > 0)
                {
                    App.ModelServices.ImportStatusText = "Deleting current users...";
                    
                    await FetchUserPrivilegeSettingsAsync();
                    log.Debug("Deleting current users...");

                    // The loop reads this snapshot, which no fetch replaces while it runs. A
                    // failed delete is only logged, and the import carries on.
                    var settingsBeforeImport = UserPrivilegeSettings;
                    for (var i = 0; i < settingsBeforeImport.UserList.Count; ++i)
                    {
                        var user = settingsBeforeImport.UserList[i];
                        App.ModelServices.ImportStatusText = "Deleting: " + user.UserName;

                        if (await Task.Run(() => App.ModelServices.Model.DeleteUser(user)) == 0)
                            log.Debug("Deleted \"" + user.UserName + "\"");
                        else
                            log.Warn("Failed to delete \"" + user.UserName + "\"");
                    }

                    await FetchUserPrivilegeSettingsAsync();
                }

                if (updateSettings)
                {
                    log.Debug("Removing duplicate users...");
                    // The imported list is deduplicated by name. A null imported list throws here
                    // and is reported through the general error catch below.
                    var users = RemoveDuplicates(settings.UserList);
                    if (users != null && users.Count > 0)
                    {
                        // Status text is reset, then one line is appended per added user.
                        App.ModelServices.ImportStatusText = "";
                        log.Debug("Adding users...");
                        foreach (var user in users)
                        {
                            App.ModelServices.ImportStatusText += "Adding: " + user.UserName + "\n";
                            log.Debug("Adding: " + user.UserName);
                            // The return value of AddUser is not checked. Each user is added in
                            // list order.
                            await Task.Run(() => App.ModelServices.Model.AddUser(user));
                        }
                    }
                }

                log.Debug("Fetching user privilege settings...");
                // The final refetch reassigns the settings, so the grid shows the users now on the
                // camera.
                await FetchUserPrivilegeSettingsAsync();
                success = true;

                log.Debug("User settings import completed");
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error(ex.Message);

                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));

                success = false;
            }
            catch (DalsanixException ex)
            {
                log.Error(ex.Message);

                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.CameraError"));

                success = false;
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);

                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.GeneralError"));

                success = false;
            }

            return success;
        }

        private void UpdateUsers()
        {
            var i = 0;
            // Row 0 is always the fixed admin SuperAdmin row, added even when the list is null.
            // Listed users are numbered from 1, so two users get indices 1 and 2.
            Users.Clear();

            Users.Add(new UserLineItem(0, "admin", "SuperAdmin", "admin", true));
            ++i;

            if (UserPrivilegeSettings == null || UserPrivilegeSettings.UserList == null) return;

            foreach (var member in UserPrivilegeSettings.UserList)
            {
                Users.Add(new UserLineItem(i, member.UserName, member.GroupName, member.Desc, false));
                ++i;
            }
        }

        /// <summary>
        /// Keeps the first user for each name, compared with case-sensitive ==. For example, [ann,
        /// bob, ann2 named "ann"] gives [ann, bob], and "Ann" would stay as a separate user. Each
        /// user scans the kept list, so the cost is quadratic.
        /// </summary>
        private List<UserPrivilegeSettings.User> RemoveDuplicates(List<UserPrivilegeSettings.User> users)
        {
            var uniqueUsers = new List<UserPrivilegeSettings.User>();
            foreach (var user in users)
            {
                if (uniqueUsers.Select((item, i) => new {Item = item, Index = i})
                        .FirstOrDefault(x => x.Item.UserName == user.UserName) == null)
                {
                    uniqueUsers.Add(user);
                }
            }

            return uniqueUsers;
        }
    }
}
