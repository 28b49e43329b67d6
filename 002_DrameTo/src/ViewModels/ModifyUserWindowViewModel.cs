/*
 * Backs a dialog that edits one user's name, description, password, privilege level and granted
 * privileges, then sends that user to the model. The constructor finds the user by name: "admin"
 * gets a fixed SuperAdmin view, and any other user is loaded through UpdateParameters, which fills
 * the level options and marks the privileges the user already holds. Levels are stored as internal
 * keys but shown as localized strings, so GetPrivilegeLevelKey and GetPrivilegeLevelDisplay
 * convert between the two. The last key is also kept so a culture change can rebuild the labels.
 * On Apply, UpdateUserSettings writes the form back into UserList[UserIndex] before ModifyUser
 * runs, and the window is asked to close only on success.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Utilities;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Models;
using DrameTo.Localization;
using NLog;
using BeldaVo;
using static BeldaVo.UserPrivilegeSettings;


namespace DrameTo.ViewModels;

public partial class ModifyUserWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Set while this class assigns SelectedPrivilegeLevel itself, so
    /// OnSelectedPrivilegeLevelChanged only records the key and does not rebuild privileges partway
    /// through; it is cleared in a finally each time.
    /// </summary>
    private bool suppressPrivilegeLevelChange;
    /// <summary>
    /// Internal key, such as "Operator", of the last non-empty selection, kept because a display
    /// string can no longer be mapped back once the language changes.
    /// </summary>
    private string selectedPrivilegeLevelKey = string.Empty;
    private Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Position in UserList of the user being edited; every read and write of user data goes
    /// through UserList[UserIndex].
    /// </summary>
    [ObservableProperty] private int userIndex;
    [ObservableProperty] private ObservableCollection<User> userList = new();
    [ObservableProperty] private string username = string.Empty;
    [ObservableProperty] private string newPswd = string.Empty;
    [ObservableProperty] private string confirmNewPswd = string.Empty;
    [ObservableProperty] private string userDescription = string.Empty;
    [ObservableProperty] private bool settingsChangeSuccess = false;
    [ObservableProperty] private bool applyButtonEnabled = true;
    [ObservableProperty] private ObservableGroupedCollection<bool, PrivilegeDisplayInfo> privileges = new();
    /// <summary>
    /// Privileges shown for the selected level; each item's IsGranted decides what
    /// UpdateUserSettings writes back.
    /// </summary>
    [ObservableProperty] private ObservableCollection<PrivilegeDisplayInfo> privDisplayInfoCollection = new();

    /// <summary>
    /// A change here also raises a change notice for TitleText, so the title switches between its
    /// modify and view text.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TitleText))]
    private bool isAdminUser;

    /// <summary>
    /// When false, the password fields are skipped by both the validation and UpdateUserSettings.
    /// </summary>
    [ObservableProperty]
    private bool isPasswordModified;

    [ObservableProperty]
    private List<string> privilegeLevelOptions = new();

    [ObservableProperty]
    private string selectedPrivilegeLevel = string.Empty;

    public ModifyUserWindowViewModel()
    {
        // A weak subscription, so the LocalizationManager instance does not keep this view model
        // alive through its event.
        WeakEventHandlerManager.Subscribe<LocalizationManager, PropertyChangedEventArgs, ModifyUserWindowViewModel>(LocalizationManager.Instance, nameof(LocalizationManager.PropertyChanged), LocalizationManagerOnPropertyChanged);
    }

    public ModifyUserWindowViewModel(List<User> userList, string username)
    {
        // Copies the list into a new collection, but the User objects are the caller's own, so
        // UpdateUserSettings edits them in place.
        UserList = new ObservableCollection<User>(userList);
        WeakEventHandlerManager.Subscribe<LocalizationManager, PropertyChangedEventArgs, ModifyUserWindowViewModel>(LocalizationManager.Instance, nameof(LocalizationManager.PropertyChanged), LocalizationManagerOnPropertyChanged);

        // With a null username only the list is set up, and UserIndex stays 0.
        if (username != null)
        {
            // The user named "admin" gets one fixed SuperAdmin option and the full privilege list;
            // UpdateParameters is not used, because it returns early for admin users.
            if (username == "admin")
            {
                IsAdminUser = true;
                Username = username;
                UserDescription = "admin";
                suppressPrivilegeLevelChange = true;
                try
                {
                    PrivilegeLevelOptions = new List<string> { GetPrivilegeLevelDisplay("SuperAdmin") };
                    SelectedPrivilegeLevel = GetPrivilegeLevelDisplay("SuperAdmin");
                    // These items come straight from CreatePrivilege with IsGranted true and are
                    // never checked against the user's own privilege list.
                    PrivDisplayInfoCollection = new ObservableCollection<PrivilegeDisplayInfo>(
                        GetAccessiblePrivileges(SelectedPrivilegeLevel));
                }
                finally
                {
                    suppressPrivilegeLevelChange = false;
                }
            }
            else
            {
                IsAdminUser = false;
                // Pairs each user with its index and takes the first exact name match; First
                // throws InvalidOperationException if no user has that name.
                UserIndex = userList
                    .Select((item, i) => new { Item = item, Index = i })
                    .First(x => x.Item.UserName == username)
                    .Index;
                // display access privilege based on user groupname
                UpdateParameters(UserList[UserIndex].GroupName);
            }
        }
    }

    public event EventHandler? OnRequestClose;

    public string TitleText => !IsAdminUser 
        ? L("ViewModel.ModifyUserWindowViewModel.Title.ModifyUserSettings") 
        : L("ViewModel.ModifyUserWindowViewModel.Title.ViewUserSettings");

    /// <summary>
    /// The generated command passes in the pressed Button so that message boxes can be parented to
    /// its window.
    /// </summary>
    [RelayCommand]
    public async Task ApplyButtonPressedAsync(Button btn)
    {
        // Kept disabled for the whole call, so a second press cannot start another ModifyUser
        // while one is pending.
        ApplyButtonEnabled = false;
        var parent = btn.GetVisualRoot() as Window ?? App.WindowManager.MainView;

        try
        {
            // First, validate data
            if (IsPasswordModified && !App.ModelServices.IsPasswordEntryValid(NewPswd, ConfirmNewPswd, null))
            {
                // When the password check returns false, UserList is left untouched and the
                // finally still re-enables Apply.
                return;
            }

            // Must run before ModifyUser, because the form values reach the model only through the
            // edited User in UserList.
            UpdateUserSettings();

            // Apply button here to modify user settings
            SettingsChangeSuccess = await Task.Run(() => App.ModelServices.Model.ModifyUser(UserList[UserIndex])) == BeldaVo.IBeldaVo.GeneralError.NO_ERROR;

            // Reloading through the main window's user settings tab keeps its list in step before
            // the status text is set and the window closes.
            if (SettingsChangeSuccess)
            {
                // Update list of users
                await ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).UserSettingsTabVm
                    .FetchUserPrivilegeSettingsAsync();

                _ = string.Format(CultureInfo.CurrentUICulture,
                    L("ViewModel.ModifyUserWindowViewModel.Message.ModifiedUserSettingsFormat"), UserList[UserIndex].UserName);
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext!)
                    .UpdateActionStatusText(
                        "ViewModel.ModifyUserWindowViewModel.Message.ModifiedUserSettingsFormat",
                        UserList[UserIndex].UserName);
                log.Info($"Modified user settings for user: {UserList[UserIndex].UserName}");
                // Raised only on success; after a failure or an exception the window stays open
                // with the entered values.
                OnRequestClose?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (UserInputException ex)
        {
            // Each handler logs the message and shows it in a box whose title depends on the
            // exception type.
            log.Error(ex.Message);
            await Views.MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.UserInputError"),
                Views.MessageBox.MessageBoxButtons.Ok);
        }
        catch (FailedToCommunicateException ex)
        {
            log.Error(ex.Message);
            await Views.MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.ConnectionError"),
                Views.MessageBox.MessageBoxButtons.Ok);
        }
        catch (DalsanixException ex)
        {
            log.Error(ex.Message);
            await Views.MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.CameraError"),
                Views.MessageBox.MessageBoxButtons.Ok);
        }
        catch (Exception ex)
        {
            log.Error(ex.Message);
            await Views.MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.GeneralError"),
                Views.MessageBox.MessageBoxButtons.Ok);
        }
        finally
        {
            // Regardless of what happens, re-enable the Apply button.
            ApplyButtonEnabled = true;
        }
    }

    /// <summary>
    /// Gets a list of accessible privileges based on privilege level.
    /// Currently available privileges:
    /// 9100000001 - Live Video
    /// 9500000001 - Camera Settings
    /// 9100000002 - Sensor Settings
    /// 9200000001 - Video playback
    /// 9200000002 - Video backup
    /// 9200000008 - Record policy
    /// 9200000016 - Disk management
    /// 9400000002 - Privilege management
    /// 9500000002 - System Maintenance
    /// 9600000001 - Log
    /// </summary>
    /// <param name="priviLevel">GivenPrivilege level</param>
    public List<PrivilegeDisplayInfo> GetAccessiblePrivileges(string priviLevel)
    {
        var accessiblePrivileges = new List<PrivilegeDisplayInfo>();

        // A null or empty level yields an empty list, which leaves the privilege view blank.
        if (string.IsNullOrEmpty(priviLevel))
        {
            return accessiblePrivileges;
        }

        // Accepts either a localized display string or a raw key, since GetPrivilegeLevelKey
        // passes unmatched input through unchanged.
        var key = GetPrivilegeLevelKey(priviLevel);
        // SuperAdmin and Administrators share the full set of codes, and any unknown key falls
        // through every branch and returns an empty list.
        if (key == "SuperAdmin" || key == "Administrators")
        {
            accessiblePrivileges.Add(CreatePrivilege("9100000001", "ViewModel.ModifyUserWindowViewModel.Privilege.LiveVideo.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.LiveVideo.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9500000001", "ViewModel.ModifyUserWindowViewModel.Privilege.CameraSettings.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.CameraSettings.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9100000002", "ViewModel.ModifyUserWindowViewModel.Privilege.SensorSettings.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.SensorSettings.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9200000001", "ViewModel.ModifyUserWindowViewModel.Privilege.VideoPlayback.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.VideoPlayback.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9200000002", "ViewModel.ModifyUserWindowViewModel.Privilege.VideoBackup.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.VideoBackup.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9200000008", "ViewModel.ModifyUserWindowViewModel.Privilege.RecordPolicy.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.RecordPolicy.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9200000016", "ViewModel.ModifyUserWindowViewModel.Privilege.DiskManagement.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.DiskManagement.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9400000002", "ViewModel.ModifyUserWindowViewModel.Privilege.PrivilegeManagement.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.PrivilegeManagement.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9500000002", "ViewModel.ModifyUserWindowViewModel.Privilege.SystemMaintenance.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.SystemMaintenance.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9600000001", "ViewModel.ModifyUserWindowViewModel.Privilege.Log.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.Log.Desc"));
        }
        else if (key == "Operator")
        {
            // Operator gets a five-code subset of the full set, in its own order.
            accessiblePrivileges.Add(CreatePrivilege("9100000001", "ViewModel.ModifyUserWindowViewModel.Privilege.LiveVideo.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.LiveVideo.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9500000001", "ViewModel.ModifyUserWindowViewModel.Privilege.CameraSettings.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.CameraSettings.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9100000002", "ViewModel.ModifyUserWindowViewModel.Privilege.SensorSettings.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.SensorSettings.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9500000002", "ViewModel.ModifyUserWindowViewModel.Privilege.SystemMaintenance.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.SystemMaintenance.Desc"));
            accessiblePrivileges.Add(CreatePrivilege("9200000001", "ViewModel.ModifyUserWindowViewModel.Privilege.VideoPlayback.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.VideoPlayback.Desc"));
        }
        else if (key == "Media user")
        {
            // Media user gets just the first code of the full set.
            accessiblePrivileges.Add(CreatePrivilege("9100000001", "ViewModel.ModifyUserWindowViewModel.Privilege.LiveVideo.Name", "ViewModel.ModifyUserWindowViewModel.Privilege.LiveVideo.Desc"));
        }

        return accessiblePrivileges;
    }

    private static PrivilegeDisplayInfo CreatePrivilege(string code, string nameKey, string descKey)
    {
        // Every privilege starts out granted, and UpdatePrivilegesForSelection later resets
        // IsGranted for non-admin users.
        return new PrivilegeDisplayInfo(code, L(nameKey), L(descKey), true);
    }

    private string GetPrivilegeLevelDisplay(string key)
    {
        // Unknown keys come back unchanged, so a group name outside the four known keys is shown
        // as it is.
        return key switch
        {
            "Administrators" => L("ViewModel.ModifyUserWindowViewModel.PrivilegeLevel.Administrators"),
            "Operator" => L("ViewModel.ModifyUserWindowViewModel.PrivilegeLevel.Operator"),
            "Media user" => L("ViewModel.ModifyUserWindowViewModel.PrivilegeLevel.MediaUser"),
            "SuperAdmin" => L("ViewModel.ModifyUserWindowViewModel.PrivilegeLevel.SuperAdmin"),
            _ => key
        };
    }

    private string GetPrivilegeLevelKey(string displayOrKey)
    {
        // Compares against the strings L returns for the current culture, so display text from
        // another language matches nothing and is returned as it is.
        if (displayOrKey == L("ViewModel.ModifyUserWindowViewModel.PrivilegeLevel.Administrators"))
        {
            return "Administrators";
        }
        if (displayOrKey == L("ViewModel.ModifyUserWindowViewModel.PrivilegeLevel.Operator"))
        {
            return "Operator";
        }
        if (displayOrKey == L("ViewModel.ModifyUserWindowViewModel.PrivilegeLevel.MediaUser"))
        {
            return "Media user";
        }
        if (displayOrKey == L("ViewModel.ModifyUserWindowViewModel.PrivilegeLevel.SuperAdmin"))
        {
            return "SuperAdmin";
        }
        return displayOrKey;
    }

    private void UpdateParameters(string privilegeLevel)
    {
        // The admin view is never rebuilt here; it is set in the constructor and on a culture
        // change.
        if (IsAdminUser)
        {
            return;
        }

        suppressPrivilegeLevelChange = true;
        try
        {
            Username = UserList[UserIndex].UserName;
            UserDescription = UserList[UserIndex].Desc;
            // The options are rebuilt in the current language before the selection is set, so the
            // selected string matches one of them.
            PrivilegeLevelOptions = new List<string>
            {
                GetPrivilegeLevelDisplay("Administrators"),
                GetPrivilegeLevelDisplay("Operator"),
                GetPrivilegeLevelDisplay("Media user")
            };
            SelectedPrivilegeLevel = GetPrivilegeLevelDisplay(privilegeLevel);
            // Called directly because the suppression flag stops OnSelectedPrivilegeLevelChanged
            // from doing it.
            UpdatePrivilegesForSelection(SelectedPrivilegeLevel);
        }
        finally
        {
            suppressPrivilegeLevelChange = false;
        }
    }

    private void UpdatePrivilegesForSelection(string privilegeLevel)
    {
        // A new collection replaces the old one, so bindings see a single property change.
        PrivDisplayInfoCollection = new ObservableCollection<PrivilegeDisplayInfo>(
            GetAccessiblePrivileges(privilegeLevel));

        // With an index outside the list, the privileges keep the IsGranted true set by
        // CreatePrivilege.
        if (UserList is null || UserIndex < 0 || UserIndex >= UserList.Count)
        {
            return;
        }

        foreach (var privilege in PrivDisplayInfoCollection)
        {
            // A privilege is marked granted only if the user's PrivilegeList holds an entry with
            // the same code; for example, a user holding one Operator code who is switched to
            // Operator sees one of five checked.
            var currentPrivilege = UserList[UserIndex].PrivilegeList
                .Select((item, i) => new { Item = item, Index = i })
                .FirstOrDefault(x => x.Item.Privilege == privilege.Code);
            privilege.IsGranted = currentPrivilege is not null;
        }
    }

    private void LocalizationManagerOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only changes to CurrentCulture matter; any other LocalizationManager property is
        // ignored.
        if (e.PropertyName != nameof(LocalizationManager.CurrentCulture))
        {
            return;
        }

        if (IsAdminUser)
        {
            // No suppression is set here, but OnSelectedPrivilegeLevelChanged still returns early
            // for admin users once it has stored the key.
            PrivilegeLevelOptions = new List<string> { GetPrivilegeLevelDisplay("SuperAdmin") };
            SelectedPrivilegeLevel = GetPrivilegeLevelDisplay("SuperAdmin");
            PrivDisplayInfoCollection = new ObservableCollection<PrivilegeDisplayInfo>(
                GetAccessiblePrivileges(SelectedPrivilegeLevel));
            return;
        }

        // The selection holds a display string in the old language, which L no longer maps back,
        // so the key kept when it was selected is used to rebuild the labels.
        var privilegeLevel = selectedPrivilegeLevelKey;
        // Rebuilding also reloads the name and description from UserList and rereads the granted
        // flags, so edits that have not been applied are lost.
        UpdateParameters(privilegeLevel);
    }

    private void UpdateUserSettings()
    {
        // Writes into the shared User object, so the edits stay in the list even if ModifyUser
        // later fails.
        UserList[UserIndex].UserName = Username;
        // Stores the internal key rather than the localized text.
        UserList[UserIndex].GroupName = GetPrivilegeLevelKey(SelectedPrivilegeLevel);
        UserList[UserIndex].Desc = UserDescription;
        if (IsPasswordModified)
        {
            UserList[UserIndex].Password = NewPswd;
        }

        // update privilege list based on privDisplayInfoCollection
        var newPrivilegeList = new List<PrivilegeInfo>();
        foreach (var privilege in PrivDisplayInfoCollection)
        {
            if (privilege.IsGranted)
            {
                // Granted privileges are rebuilt with only the code and description carried over;
                // the other arguments are fixed at 0, 0 and an empty list.
                newPrivilegeList.Add(new PrivilegeInfo(privilege.Code, privilege.Desc, 0, 0, new List<int>()));
            }
        }
        // Replaces the whole list, so any privilege the user held that is not shown for the
        // selected level is dropped.
        UserList[UserIndex].PrivilegeList = newPrivilegeList;
    }

    partial void OnSelectedPrivilegeLevelChanged(string value)
    {
        // The key is recorded even under suppression or for admin, so a culture change can always
        // find the current level.
        if (!string.IsNullOrEmpty(value)) selectedPrivilegeLevelKey = GetPrivilegeLevelKey(value);

        if (IsAdminUser || suppressPrivilegeLevelChange || string.IsNullOrEmpty(value))
        {
            return;
        }

        // A level picked in the view rebuilds the list and marks which of its codes the user
        // already holds.
        UpdatePrivilegesForSelection(value);
    }
}
