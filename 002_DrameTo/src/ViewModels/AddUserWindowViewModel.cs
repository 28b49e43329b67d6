/*
 * Backs the add-user dialog. The entered name and passwords are checked by data-annotation
 * attributes, the privilege levels are offered with labels in the current UI language, and each
 * level lists the privileges it can grant. On apply, a new user is sent to the model and the main
 * window's user settings are refreshed. Picking a level rebuilds the privilege list, and a culture
 * change reselects the same level under its new label and rebuilds the list again. For its whole
 * run the apply command flags a camera action and disables login on the main window view model,
 * then restores both in finally.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Utilities;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Localization;
using DrameTo.Models;
using DrameTo.Validation;
using DrameTo.Views;
using NLog;
using BeldaVo;
using static BeldaVo.UserPrivilegeSettings;
using User = BeldaVo.UserPrivilegeSettings.User;
using PrivilegeInfo = BeldaVo.UserPrivilegeSettings.PrivilegeInfo;

namespace DrameTo.ViewModels
{
    public partial class AddUserWindowViewModel : LocalizedObservableValidator
    {
        private Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Language-independent key of the last non-empty level choice, such as "Operator", kept so
        /// that a language change can find the same level under its new label. It stays empty until
        /// a level is picked.
        /// </summary>
        private string selectedLevelKey = string.Empty;
        
        [ObservableProperty]
        private bool addUserSuccess;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(global::DrameTo.Resources.Resources),
            ErrorMessageResourceName = "ViewModel_AddUserWindowViewModel_Validation_UsernameRequired")]
        private string username = string.Empty;

        /// <summary>
        /// The generated setter validates on every change. A 4-character entry fails MinLength(5)
        /// and a 21-character one fails MaxLength(20), while 5 to 20 characters pass the length
        /// checks. ValidPasswordCharsUsed applies as well.
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(global::DrameTo.Resources.Resources),
            ErrorMessageResourceName = "ViewModel_AddUserWindowViewModel_Validation_PasswordRequired")]
        [MinLength(5,
            ErrorMessageResourceType = typeof(global::DrameTo.Resources.Resources),
            ErrorMessageResourceName = "ViewModel_AddUserWindowViewModel_Validation_PasswordMinLength")]
        [MaxLength(20,
            ErrorMessageResourceType = typeof(global::DrameTo.Resources.Resources),
            ErrorMessageResourceName = "ViewModel_AddUserWindowViewModel_Validation_PasswordMaxLength")]
        [ValidPasswordCharsUsed]
        private string password = string.Empty;

        /// <summary>
        /// Uses the same rules as Password plus the IsMatch check naming the Password property. The
        /// setter validates only this property, so editing Password afterwards does not re-run this
        /// check here. The apply command checks both entries again through IsPasswordEntryValid.
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(global::DrameTo.Resources.Resources),
            ErrorMessageResourceName = "ViewModel_AddUserWindowViewModel_Validation_ConfirmPasswordRequired")]
        [MinLength(5,
            ErrorMessageResourceType = typeof(global::DrameTo.Resources.Resources),
            ErrorMessageResourceName = "ViewModel_AddUserWindowViewModel_Validation_PasswordMinLength")]
        [MaxLength(20,
            ErrorMessageResourceType = typeof(global::DrameTo.Resources.Resources),
            ErrorMessageResourceName = "ViewModel_AddUserWindowViewModel_Validation_PasswordMaxLength")]
        [ValidPasswordCharsUsed]
        [IsMatch(
            "Password",
            typeof(global::DrameTo.Resources.Resources),
            "ViewModel_AddUserWindowViewModel_Validation_PasswordsMustMatch"
        )]
        private string confirmPassword = string.Empty;

        [ObservableProperty]
        private string addUserResponseMessage = string.Empty;

        /// <summary>
        /// Holds the label as displayed in the current language, not the key, and
        /// GetPrivilegeLevelKey converts it. Every actual change runs OnPrivilegeLevelChanged.
        /// </summary>
        [ObservableProperty]
        private string privilegeLevel = string.Empty;

        /// <summary>
        /// Replaced whole rather than edited, so the setter's change notification rebinds the view.
        /// The apply command reads IsGranted from each item.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<PrivilegeDisplayInfo> privilegeDisplayInfoCollection = new ();

        [ObservableProperty]
        private string description = string.Empty;

        /// <summary>
        /// Raised only after a successful add, once the success message box has been dismissed.
        /// Nothing else in this class raises it.
        /// </summary>
        public event EventHandler? OnRequestClose;
        
        public AddUserWindowViewModel()
        {
            // Subscribes weakly, so the LocalizationManager singleton does not keep this view
            // model alive after its dialog is gone.
            WeakEventHandlerManager.Subscribe<LocalizationManager, PropertyChangedEventArgs, AddUserWindowViewModel>(LocalizationManager.Instance, nameof(LocalizationManager.PropertyChanged), LocalizationManagerOnPropertyChanged);
        }

        /// <summary>
        /// Built anew on each read with labels in the current language, so raising PropertyChanged
        /// for this name is enough to refresh the combo box. SuperAdmin is mapped by
        /// GetPrivilegeLevelKey but is not offered here.
        /// </summary>
        public List<string> PrivilegeLevelOptions =>
            new()
            {
                AdministratorsLabel,
                OperatorLabel,
                MediaUserLabel
            };

        /// <summary>
        /// Each label is looked up at every read, so comparisons in GetPrivilegeLevelKey always use
        /// the current language.
        /// </summary>
        private string AdministratorsLabel => L("ViewModel.AddUserWindowViewModel.PrivilegeLevel.Administrators");

        private string OperatorLabel => L("ViewModel.AddUserWindowViewModel.PrivilegeLevel.Operator");

        private string MediaUserLabel => L("ViewModel.AddUserWindowViewModel.PrivilegeLevel.MediaUser");

        private string SuperAdminLabel => L("ViewModel.AddUserWindowViewModel.PrivilegeLevel.SuperAdmin");

        /// <summary>
        /// The generated command passes the clicked button. The steps run in order: set the main
        /// window flags, check the passwords, build the user from the granted privileges and the
        /// level key, and add it off the UI thread. On success the method then refreshes the user
        /// settings, reports the result and asks the dialog to close.
        /// </summary>
        [RelayCommand]
        public async Task ApplyButtonPressedAsync(Button btn)
        {
            // Message boxes are parented to the window holding the button, or to the main view
            // when the root is not a Window.
            var parent = btn.GetVisualRoot() as Window ?? App.WindowManager.MainView;

            // The two flags set here are restored in finally on every path, including when
            // IsPasswordEntryValid returns false.
            try
            {
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).CameraActionRequested = true;
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).LoginButtonEnabled = false;

                // A null currentPassword is passed because a new user has none. When this returns
                // false, the method itself shows nothing and only the finally block runs.
                if (App.ModelServices.IsPasswordEntryValid(newPassword: Password, confirmNewPassword: ConfirmPassword, currentPassword: null))
                {
                    // Collect the privileges granted to the new user
                    var tempPrivilegeList = new List<PrivilegeInfo>();
                    foreach (var priv in PrivilegeDisplayInfoCollection)
                    {
                        if (priv.IsGranted)
                        {
                            // Only the code and description are taken from the display item. The
                            // two zeros and the empty list are passed as given.
                            var newPrivilege = new PrivilegeInfo(
                                priv.Code,
                                priv.Desc,
                                0,
                                0,
                                new List<int>());
                            tempPrivilegeList.Add(newPrivilege);
                        }
                    }

                    // Converts the displayed label to its fixed key. A text matching no current
                    // label passes through unchanged.
                    var privilegeLevelKey = GetPrivilegeLevelKey(PrivilegeLevel);

                    // Save the settings
                    var newUser = new User(
                        uname: Username,
                        password: Password,
                        privilegeLevel: privilegeLevelKey,
                        lockFlag: 0,
                        lockTime: 0,
                        multiLoginFlag: 0,
                        desc: Description,
                        privilegeList: tempPrivilegeList);

                    // AddUser runs on a pool thread so the dialog stays responsive. A return of 0
                    // counts as success; any other value leaves AddUserSuccess false, shows no
                    // message and keeps the window open.
                    AddUserSuccess = await Task.Run(() => App.ModelServices.Model.AddUser(newUser) == 0);
                    if (AddUserSuccess)
                    {
                        // The settings are reloaded before UpdateUsersGrid runs, so the grid is
                        // built from data that includes the new user.
                        await ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).UserSettingsTabVm
                            .FetchUserPrivilegeSettingsAsync();

                        // Update the internal DataGrids
                        ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).UserSettingsTabVm.UpdateUsersGrid();

                        // Formatted with CurrentUICulture, so the user name lands in the format
                        // string of the active language.
                        var addUserSuccessMessage = string.Format(CultureInfo.CurrentUICulture,
                            L("ViewModel.AddUserWindowViewModel.Message.AddUserSuccessFormat"), newUser.UserName);

                        // Update the toolbar panel in the bottom that the user is added
                        ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).UpdateActionStatusText(
                            "ViewModel.AddUserWindowViewModel.Message.AddUserSuccessFormat", new object?[] { newUser.UserName });

                        AddUserResponseMessage = addUserSuccessMessage;
                        log.Info($"Added new user: {newUser.UserName}");

                        await MessageBox.Show(parent, addUserSuccessMessage,
                            L("ViewModel.AddUserWindowViewModel.Title.AddUserSuccess"),
                            MessageBox.MessageBoxButtons.Ok);

                        // The settings are fetched a second time after the message box is
                        // dismissed, before the close request is raised.
                        await ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).UserSettingsTabVm
                            .FetchUserPrivilegeSettingsAsync();

                        // With no subscriber, the null-conditional call does nothing and the
                        // dialog stays open.
                        OnRequestClose?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
            catch (UserInputException ex)
            {
                // Camera, connection and input errors each get their own localized title, and the
                // exception text is shown as is. The catch order matters: more specific types must
                // stay before DalsanixException and Exception.
                log.Error(ex.Message);
                await MessageBox.Show(
                    parent,
                    ex.Message,
                    L("Common.MessageBoxTitle.UserInputError"),
                    MessageBox.MessageBoxButtons.Ok);
            }
            catch (FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(
                    parent,
                    ex.Message,
                    L("Common.MessageBoxTitle.ConnectionError"),
                    MessageBox.MessageBoxButtons.Ok);
            }
            catch (DalsanixException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(
                    parent,
                    ex.Message,
                    L("Common.MessageBoxTitle.CameraError"),
                    MessageBox.MessageBoxButtons.Ok);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(
                    parent,
                    ex.Message,
                    L("Common.MessageBoxTitle.GeneralError"),
                    MessageBox.MessageBoxButtons.Ok);
            }
            finally
            {
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).CameraActionRequested = false;
                ((MainWindowViewModel)App.WindowManager.MainView.DataContext!).LoginButtonEnabled = true;
            }
        }

        /// <summary>
        /// The name and description are resolved in the current language at call time, which is why
        /// rebuilding the list after a culture change shows new text. The fourth argument is always
        /// true.
        /// </summary>
        private static PrivilegeDisplayInfo CreatePrivilege(string code, string nameKey, string descKey)
        {
            return new PrivilegeDisplayInfo(code, L(nameKey), L(descKey), true);
        }

        /// <summary>
        /// Checks run in order and the first match wins. Any other text, such as a key itself or a
        /// label left over from another language, comes back unchanged. Example: with the Operator
        /// label shown, "Operator" is returned, while the Media user label yields "Media user" with
        /// its space.
        /// </summary>
        private string GetPrivilegeLevelKey(string displayOrKey)
        {
            if (displayOrKey == AdministratorsLabel) return "Administrators";
            if (displayOrKey == OperatorLabel) return "Operator";
            if (displayOrKey == MediaUserLabel) return "Media user";
            if (displayOrKey == SuperAdminLabel) return "SuperAdmin";
            return displayOrKey;
        }

        /// <summary>
        /// Replaces the collection instead of clearing it. The new items are fresh objects, so
        /// grant choices made on the old items are not carried over.
        /// </summary>
        private void UpdatePrivilegeList()
        {
            PrivilegeDisplayInfoCollection = new ObservableCollection<PrivilegeDisplayInfo>(
                GetAccessiblePrivileges(PrivilegeLevel)
            );
        }

        /// <summary>
        /// The generated hook runs only when the value actually changes. An empty value keeps the
        /// previous key but still rebuilds the list, which then comes out empty.
        /// </summary>
        partial void OnPrivilegeLevelChanged(string value)
        {
            if (!string.IsNullOrEmpty(value)) selectedLevelKey = GetPrivilegeLevelKey(value);
            UpdatePrivilegeList();
        }

        private void LocalizationManagerOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(LocalizationManager.CurrentCulture))
                return;

            // The options are rebuilt on every read, so raising this notification is enough to
            // make the combo box show the new language. The chosen level still holds the old
            // language's label, so it is replaced by the new label of the key kept at the choice.
            var levelKey = selectedLevelKey;
            OnPropertyChanged(nameof(PrivilegeLevelOptions));
            // Example: the key "Operator" finds the new Operator label, and setting it fires
            // OnPrivilegeLevelChanged. When nothing matches, as with "SuperAdmin" (which is not
            // offered) or an empty key, PrivilegeLevel keeps its old text.
            PrivilegeLevel = PrivilegeLevelOptions.Find(o => GetPrivilegeLevelKey(o) == levelKey) ?? PrivilegeLevel;
            // Needed because the setter skips the change hook when the value is unchanged, as in
            // the no-match case, yet the privilege names must still follow the new language.
            UpdatePrivilegeList();
        }
        
        /// <summary>
        /// A null or empty level gives an empty list. SuperAdmin and Administrators share the same
        /// ten privileges, Operator gets five and Media user gets one. Any other key gives an empty
        /// list, and the codes are passed through as given.
        /// </summary>
        private List<PrivilegeDisplayInfo> GetAccessiblePrivileges(string priviLevel)
        {
            var returnList = new List<PrivilegeDisplayInfo>();
            if (string.IsNullOrEmpty(priviLevel))
            {
                return returnList;
            }

            var privilegeLevelKey = GetPrivilegeLevelKey(priviLevel);

            if (privilegeLevelKey == "SuperAdmin" ||
                privilegeLevelKey == "Administrators")
            {
                returnList.Add(CreatePrivilege("9100000001",
                    "ViewModel.AddUserWindowViewModel.Privilege.LiveVideo.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.LiveVideo.Desc"));

                returnList.Add(CreatePrivilege("9500000001",
                    "ViewModel.AddUserWindowViewModel.Privilege.CameraSettings.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.CameraSettings.Desc"));

                returnList.Add(CreatePrivilege("9100000002",
                    "ViewModel.AddUserWindowViewModel.Privilege.SensorSettings.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.SensorSettings.Desc"));

                returnList.Add(CreatePrivilege("9200000001",
                    "ViewModel.AddUserWindowViewModel.Privilege.VideoPlayback.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.VideoPlayback.Desc"));

                returnList.Add(CreatePrivilege("9200000002",
                    "ViewModel.AddUserWindowViewModel.Privilege.VideoBackup.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.VideoBackup.Desc"));

                returnList.Add(CreatePrivilege("9200000008",
                    "ViewModel.AddUserWindowViewModel.Privilege.RecordPolicy.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.RecordPolicy.Desc"));

                returnList.Add(CreatePrivilege("9200000016",
                    "ViewModel.AddUserWindowViewModel.Privilege.DiskManagement.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.DiskManagement.Desc"));

                returnList.Add(CreatePrivilege("9400000002",
                    "ViewModel.AddUserWindowViewModel.Privilege.PrivilegeManagement.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.PrivilegeManagement.Desc"));

                returnList.Add(CreatePrivilege("9500000002",
                    "ViewModel.AddUserWindowViewModel.Privilege.SystemMaintenance.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.SystemMaintenance.Desc"));

                returnList.Add(CreatePrivilege("9600000001",
                    "ViewModel.AddUserWindowViewModel.Privilege.Log.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.Log.Desc"));
            }
            else if (privilegeLevelKey == "Operator")
            {
                returnList.Add(CreatePrivilege("9100000001",
                    "ViewModel.AddUserWindowViewModel.Privilege.LiveVideo.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.LiveVideo.Desc"));

                returnList.Add(CreatePrivilege("9500000001",
                    "ViewModel.AddUserWindowViewModel.Privilege.CameraSettings.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.CameraSettings.Desc"));

                returnList.Add(CreatePrivilege("9100000002",
                    "ViewModel.AddUserWindowViewModel.Privilege.SensorSettings.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.SensorSettings.Desc"));

                returnList.Add(CreatePrivilege("9500000002",
                    "ViewModel.AddUserWindowViewModel.Privilege.SystemMaintenance.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.SystemMaintenance.Desc"));

                returnList.Add(CreatePrivilege("9200000001",
                    "ViewModel.AddUserWindowViewModel.Privilege.VideoPlayback.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.VideoPlayback.Desc"));
            }
            else if (privilegeLevelKey == "Media user")
            {
                returnList.Add(CreatePrivilege("9100000001",
                    "ViewModel.AddUserWindowViewModel.Privilege.LiveVideo.Name",
                    "ViewModel.AddUserWindowViewModel.Privilege.LiveVideo.Desc"));
            }

            return returnList;
        }
    }
}
