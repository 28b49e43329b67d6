/*
 * Backs a dialog that adds one IP range rule to, or edits one in, the white list or black list of
 * an IpFilterSettings object. The constructors fix the mode (new or edit) and which list is
 * targeted, and for an edit they find the item's position in that list. ApplyButtonPressedAsync
 * checks both addresses, writes the rule into the in-memory list, and sends the whole settings
 * object to the camera on a worker thread. On success it refreshes the main window's network
 * services tab and its status text, then raises OnRequestClose. On failure it shows a message box
 * and takes back a rule it had just added.
 */
using static BeldaVo.NetworkSettings;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Avalonia.Controls;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DrameTo.Validation;
using DrameTo.Views;

using BraneTia;

using NLog;

using BeldaVo;

namespace DrameTo.ViewModels
{
    public partial class IpFilterRuleWindowViewModel : LocalizedObservableValidator
    {
        /// <summary>
        /// Does not consult the main window, so IsWhiteList keeps its default false and a new rule
        /// from this instance goes to Black_List, inside a settings object of its own.
        /// </summary>
        public IpFilterRuleWindowViewModel()
        {
            Settings = new IpFilterSettings();
            IsNewRule = true;
            StartIp = string.Empty;
            EndIp = string.Empty;
            Desc = string.Empty;
            UpdateTitle();
        }

        /// <summary>
        /// Creates a new rule that will be added to the given settings, in the list the main
        /// window's network services tab shows (as in the edit constructor).
        /// </summary>
        public IpFilterRuleWindowViewModel(IpFilterSettings settings)
        {
            Settings = settings;
            // Copies which list type the network services tab has selected; the dialog uses this
            // value for its whole life.
            IsWhiteList = ((MainWindowViewModel)App.WindowManager.MainView!.DataContext!).NetworkServicesTabVm.IsWhiteListRuleType;
            IsNewRule = true;
            StartIp = string.Empty;
            EndIp = string.Empty;
            Desc = string.Empty;
            UpdateTitle();
        }

        public IpFilterRuleWindowViewModel(IpFilterSettings settings, IpFilterSettings.IpFilterItem item)
        {
            Settings = settings;
            StartIp = item.Begin;
            EndIp = item.End;
            Desc = item.Description;
            IsWhiteList = ((MainWindowViewModel)App.WindowManager.MainView!.DataContext!).NetworkServicesTabVm.IsWhiteListRuleType;
            // The edit path in ApplyButtonPressedAsync writes through this index, so the item has
            // to be found in the list that matches IsWhiteList.
            FilterListIndex = IsWhiteList ? Settings.White_List.IndexOf(item) : Settings.Black_List.IndexOf(item);
            IsNewRule = false;
            UpdateTitle();
        }

        /// <summary>
        /// Raised only after the camera accepts the settings and the tab has been refreshed.
        /// </summary>
        public event EventHandler? OnRequestClose;

        /// <summary>
        /// IsNewRule, IsWhiteList and FilterListIndex are set only by the constructors.
        /// </summary>
        public bool IsNewRule
        {
            get => isNewRule;
            private set { isNewRule = value; }
        }

        public bool IsWhiteList
        {
            get => isWhiteList;
            private set { isWhiteList = value; }
        }

        public int FilterListIndex
        {
            get => filterListIndex;
            private set { filterListIndex = value; }
        }


        /// <summary>
        /// This initial value is always replaced by UpdateTitle in the constructors.
        /// </summary>
        [ObservableProperty]
        private string title = L("ViewModel.IpFilterRuleWindowViewModel.Title.NewRule");

        /// <summary>
        /// These attributes feed the binding's error display; the apply path runs its own regex
        /// check in UpdateIpValidationMessages instead.
        /// </summary>
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "Validation_IpAddressRequired")]
        [ValidIPv4]
        private string startIp = string.Empty;

        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = "Validation_IpAddressRequired")]
        [ValidIPv4]
        private string endIp = string.Empty;

        [ObservableProperty]
        private string desc = string.Empty;

        /// <summary>
        /// Every constructor replaces this default.
        /// </summary>
        [ObservableProperty]
        private IpFilterSettings settings = new IpFilterSettings();

        /// <summary>
        /// An empty string means no error for that field; only UpdateIpValidationMessages sets
        /// these two.
        /// </summary>
        [ObservableProperty]
        private string beginIpErrorMsg = string.Empty;

        [ObservableProperty]
        private string endIpErrorMsg = string.Empty;

        /// <summary>
        /// Cleared for the length of an apply and set again in its finally block, so a second click
        /// can't start an overlapping save.
        /// </summary>
        [ObservableProperty]
        private bool isApplyButtonEnabled = true;

        public string ApplyButtonTooltip => L("ViewModel.IpFilterRuleWindowViewModel.Tooltip.ApplyButton");

        [RelayCommand]
        public async Task ApplyButtonPressedAsync(Button? btn = null)
        {
            // Done before any await, so the button is already disabled when the first await
            // yields.
            IsApplyButtonEnabled = false;
            IpFilterSettings.IpFilterItem? newRule = null;
            var saved = false;
            try
            {
                // Either returns true or throws UserInputException, which the first catch below
                // reports.
                if (IsUserEntryValidated())
                {
                    if (IsWhiteList)
                    {
                        if (IsNewRule)
                        {
                            // The assignment inside the call keeps a reference to the new item, so
                            // the finally block can remove that exact object if the save fails.
                            Settings.White_List.Add(
                                newRule = new IpFilterSettings.IpFilterItem { Begin = StartIp, End = EndIp, Description = Desc });
                        }
                        else
                        {
                            // An edit changes the existing item object in place; the finally block
                            // removes only added rules, so these values stay in Settings after a
                            // failed save.
                            Settings.White_List[FilterListIndex].Begin = StartIp;
                            Settings.White_List[FilterListIndex].End = EndIp;
                            Settings.White_List[FilterListIndex].Description = Desc;
                        }
                    }
                    else
                    {
                        if (IsNewRule)
                        {
                            Settings.Black_List.Add(
                                newRule = new IpFilterSettings.IpFilterItem { Begin = StartIp, End = EndIp, Description = Desc });
                        }
                        else
                        {
                            Settings.Black_List[FilterListIndex].Begin = StartIp;
                            Settings.Black_List[FilterListIndex].End = EndIp;
                            Settings.Black_List[FilterListIndex].Description = Desc;
                        }
                    }

                    // The rule is written into the in-memory Settings lists before this call. If
                    // the camera returns anything other than 0, the window stays open and says so,
                    // and a new rule is taken out again below, so another attempt adds it once.
                    if (await Task.Run(() => App.ModelServices.Model.SetIpFilterSettings(Settings) == 0))
                    {
                        // Set before the refresh calls, so if one of them throws, the rule the
                        // camera already accepted is not removed again.
                        saved = true;
                        // Awaited before UpdateIpFilterGrid, so the grid is rebuilt only after the
                        // fetch completes.
                        await ((MainWindowViewModel)App.WindowManager.MainView!.DataContext!).NetworkServicesTabVm.FetchIpFilterSettingsAsync();
                        ((MainWindowViewModel)App.WindowManager.MainView!.DataContext!).NetworkServicesTabVm.UpdateIpFilterGrid();
                        // A resource key, not translated text, goes to UpdateActionStatusText.
                        string msg = IsNewRule ? "ViewModel.IpFilterRuleWindowViewModel.Status.AddedRule" : "ViewModel.IpFilterRuleWindowViewModel.Status.ModifiedRule";
                        ((MainWindowViewModel)App.WindowManager.MainView!.DataContext!).UpdateActionStatusText(msg);
                        log.Info(IsNewRule ? "Added new IP Filter setting entry" : "Modified existing IP Filter settings");
                        OnRequestClose?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        // The window stays open, and a new rule is removed in the finally block.
                        await MessageBox.Show(App.WindowManager.MainView!,
                                              L("ViewModel.NetworkServicesTabViewModel.Status.IpFilterSettingsApplyFailed"),
                                              L("Common.MessageBoxTitle.CameraError"),
                                              MessageBox.MessageBoxButtons.Ok);
                    }
                }
            }
            catch (UserInputException e)
            {
                // Only this case and the general one are logged; communication and camera
                // exceptions are just shown.
                log.Error(e.Message);
                await MessageBox.Show(App.WindowManager.MainView!,
                                      e.Message,
                                      L("Common.MessageBoxTitle.UserInputError"),
                                      MessageBox.MessageBoxButtons.Ok);
            }
            catch (FailedToCommunicateException e)
            {
                await MessageBox.Show(App.WindowManager.MainView!,
                                      e.Message,
                                      L("Common.MessageBoxTitle.ConnectionError"),
                                      MessageBox.MessageBoxButtons.Ok);
            }
            catch (DalsanixException e)
            {
                await MessageBox.Show(App.WindowManager.MainView!,
                                      e.Message,
                                      L("Common.MessageBoxTitle.CameraError"),
                                      MessageBox.MessageBoxButtons.Ok);
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                await MessageBox.Show(App.WindowManager.MainView!,
                                      e.Message,
                                      L("Common.MessageBoxTitle.GenericError"),
                                      MessageBox.MessageBoxButtons.Ok);
            }
            finally
            {
                if (!saved && newRule != null)
                    (IsWhiteList ? Settings.White_List : Settings.Black_List).Remove(newRule);
                IsApplyButtonEnabled = true;
            }
        }

        /// <summary>
        /// Validation messages are recomputed only if one is already shown, so changing the
        /// language doesn't raise errors on fields the user hasn't submitted yet.
        /// </summary>
        protected override void OnLocalizationChanged()
        {
            UpdateTitle();
            if (!string.IsNullOrEmpty(BeginIpErrorMsg) || !string.IsNullOrEmpty(EndIpErrorMsg))
            {
                UpdateIpValidationMessages(out _);
            }
        }

        private bool IsUserEntryValidated()
        {
            if (!UpdateIpValidationMessages(out string errorMsg))
            {
                // The message is the single combined text chosen by UpdateIpValidationMessages.
                throw new UserInputException($"{errorMsg}");
            }

            return true;
        }

        private void UpdateTitle()
        {
            Title = IsNewRule
                ? L("ViewModel.IpFilterRuleWindowViewModel.Title.NewRule")
                : L("ViewModel.IpFilterRuleWindowViewModel.Title.ModifyRule");
        }

        private bool UpdateIpValidationMessages(out string errorMsg)
        {
            BeginIpErrorMsg = string.Empty;
            EndIpErrorMsg = string.Empty;
            errorMsg = string.Empty;
            bool isValidStartIp = Ipv4Regex.IsMatch(StartIp);
            bool isValidEndIp = Ipv4Regex.IsMatch(EndIp);
            if (!isValidStartIp && isValidEndIp)
            {
                BeginIpErrorMsg = L("ViewModel.IpFilterRuleWindowViewModel.Validation.BeginIpInvalid");
                errorMsg = BeginIpErrorMsg;
                return false;
            }
            if (isValidStartIp && !isValidEndIp)
            {
                EndIpErrorMsg = L("ViewModel.IpFilterRuleWindowViewModel.Validation.EndIpInvalid");
                errorMsg = EndIpErrorMsg;
                return false;
            }
            if (!isValidStartIp && !isValidEndIp)
            {
                BeginIpErrorMsg = L("ViewModel.IpFilterRuleWindowViewModel.Validation.BeginIpInvalid");
                EndIpErrorMsg = L("ViewModel.IpFilterRuleWindowViewModel.Validation.EndIpInvalid");
                errorMsg = L("ViewModel.IpFilterRuleWindowViewModel.Validation.BeginEndIpInvalid");
                return false;
            }
            return true;
        }

        private static readonly Regex Ipv4Regex =
            new("^(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\." +
                "(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\." +
                "(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\." +
                "(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");

        private Logger log = LogManager.GetCurrentClassLogger();

        private bool isNewRule;

        private bool isWhiteList;

        /// <summary>
        /// Stays -1 for new rules, where it is not read; only the edit constructor sets it.
        /// </summary>
        private int filterListIndex = -1;
    }
}
