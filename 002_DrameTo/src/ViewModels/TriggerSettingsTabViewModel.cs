/*
 * Backs a settings tab that reads, edits, applies and imports a camera's timed and scheduled
 * self-clean settings, and runs one-shot trigger sequences such as self-clean, LED toggles and
 * hardware reset. On fetch, settings go from the camera into TriggerSettings and then into the
 * bindable fields through SyncUIParams; before apply they go back the other way. Every operation
 * clears UiControlsEnabled and marks the main window busy, then restores both in a finally block.
 * Trigger sequences share IsTriggerCooldown, which disables the four trigger commands until a
 * per-action delay has passed. Fetch and import are gated on the camera type and on a field of its
 * software version string.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using DrameTo.Services;
using DrameTo.Views;
using DrameTo.ViewModels;
using DrameTo.Helpers;
using BeldaVo;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using NLog;

using Newtonsoft.Json.Linq;

using Avalonia.Controls;
using DrameTo.Validation;
using System.ComponentModel.DataAnnotations;




namespace DrameTo.ViewModels
{
  public partial class TriggerSettingsTabViewModel : LocalizedObservableValidator
  {

    /// <summary>
    /// True while ResetCleanSettings or a trigger sequence runs; it is cleared again in their
    /// finally blocks.
    /// </summary>
    [ObservableProperty]
    private bool isRunningTrigSequence;

    /// <summary>
    /// Held for the whole trigger sequence plus its delay; each change re-queries
    /// CanTriggerWithCooldown, so the four trigger buttons disable and re-enable together.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(TriggerSelfCleanCommand))]
    [NotifyCanExecuteChangedFor(nameof(TriggerLedPowerToggleCommand))]
    [NotifyCanExecuteChangedFor(nameof(TriggerLedShutoffToggleCommand))]
    [NotifyCanExecuteChangedFor(nameof(TriggerHardwareResetCommand))]
    private bool isTriggerCooldown;
    /// <summary>
    /// Starts true; each operation sets it false while working and back to true in its finally
    /// block.
    /// </summary>
    [ObservableProperty]
    private bool uiControlsEnabled = true;

    /// <summary>
    /// Set or cleared by FetchTriggerSettingsAsync from the version gate; each change refreshes the
    /// timed-clean tooltip.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TimerCleanTriggerSettingsTooltip))]
    private bool timedCleanFeatureEnabled;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ScheduledCleanTriggerSettingsTooltip))]
    private bool scheduledCleanFeatureEnabled;

    /// <summary>
    /// Text-bound interval. The attributes report required, integer and 1 to 1440 errors as the
    /// user types, and IsTriggerInputValid repeats the integer and range check before apply.
    /// </summary>
    [ObservableProperty][NotifyDataErrorInfo][Required(ErrorMessageResourceType=typeof(DrameTo.Resources.Resources), ErrorMessageResourceName="ViewModel_TriggerSettingsTabViewModel_Validation_TimedCleanRequired")][ValidInteger(ErrorMessageResourceType=typeof(DrameTo.Resources.Resources), ErrorMessageResourceName="ViewModel_TriggerSettingsTabViewModel_Validation_TimedCleanInvalidInteger")][Range(1, 1440, ErrorMessageResourceType=typeof(DrameTo.Resources.Resources), ErrorMessageResourceName="ViewModel_TriggerSettingsTabViewModel_Validation_TimedCleanOutOfRange")]
    private string timedCleanInput = string.Empty;
    /// <summary>
    /// The wait before retry n is entry n-1, and later retries reuse the last entry, so with three
    /// attempts the waits are 250 ms, then 500 ms.
    /// </summary>
    private static readonly int[] DefaultRetryDelaysMs = new[] { 250, 500 };
    /// <summary>
    /// Total calls, including the first, that ExecuteHttpWithRetryAsync makes.
    /// </summary>
    private const int DefaultRetryAttempts = 3;
    /// <summary>
    /// Each of the three slots pairs an enabled flag with a time of day; a disabled slot travels as
    /// -1 hours and -1 minutes in TriggerSettings.
    /// </summary>
    [ObservableProperty]
    private bool scheduledClean1Enabled;

    [ObservableProperty]
    private TimeSpan scheduledClean1;

    [ObservableProperty]
    private bool scheduledClean2Enabled;

    [ObservableProperty]
    private TimeSpan scheduledClean2;

    [ObservableProperty]
    private bool scheduledClean3Enabled;

    [ObservableProperty]
    private TimeSpan scheduledClean3;

    /// <summary>
    /// Working copy of the camera's settings; it is replaced on each fetch and written from the
    /// fields before apply.
    /// </summary>
    [ObservableProperty]
    private TriggerSettings triggerSettings;

    private NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Starts with an empty settings object so SyncUIParams has something to read before the first
    /// fetch, and sets all three slot times to midnight.
    /// </summary>
    public TriggerSettingsTabViewModel()
    {
      this.TriggerSettings = new TriggerSettings();
      this.ScheduledClean1 = new TimeSpan(0,0,0);
      this.ScheduledClean2 = new TimeSpan(0,0,0);
      this.ScheduledClean3 = new TimeSpan(0,0,0);
    }

    public string TimerCleanTriggerSettingsTooltip
    {
      get
      {
        return TimedCleanFeatureEnabled
          ? L("ViewModel.TriggerSettingsTabViewModel.Tooltip.TimerClean.Enabled")
          : L("ViewModel.TriggerSettingsTabViewModel.Tooltip.TimerClean.Disabled");
      }
    }

    public string ScheduledCleanTriggerSettingsTooltip
    {
      get
      {
        return ScheduledCleanFeatureEnabled
          ? L("ViewModel.TriggerSettingsTabViewModel.Tooltip.ScheduledClean.Enabled")
          : L("ViewModel.TriggerSettingsTabViewModel.Tooltip.ScheduledClean.Disabled");
      }
    }
    /// <summary>
    /// This and the following tooltips don't depend on state and are looked up on each read.
    /// </summary>
    public string ResetCleanTrigSettingsButtonTooltip
    {
      get
      {
        return L("ViewModel.TriggerSettingsTabViewModel.Tooltip.ResetCleanSettings");
      }
    }
    public string TestTriggerButtonTooltip
    {
      get
      {
        return L("ViewModel.TriggerSettingsTabViewModel.Tooltip.TestTrigger");
      }
    }

    public string LedToggleButtonTooltip
    {
      get
      {
        return L("ViewModel.TriggerSettingsTabViewModel.Tooltip.LedToggle");
      }
    }

    public string LedShutoffButtonTooltip
    {
      get
      {
        return L("ViewModel.TriggerSettingsTabViewModel.Tooltip.LedShutoffToggle");
      }
    }
    public string PoeToggleButtonTooltip
    {
      get
      {
        return L("ViewModel.TriggerSettingsTabViewModel.Tooltip.PoeToggle");
      }
    }

    public string RefreshCleanTimerSettingsButtonTooltip
    {
      get
      {
        return L("ViewModel.TriggerSettingsTabViewModel.Tooltip.RefreshCleanTimerSettings");
      }
    }

    public string ApplyCleanTimerSettingsButtonTooltip
    {
      get
      {
        return L("ViewModel.TriggerSettingsTabViewModel.Tooltip.ApplyCleanTimerSettings");
      }
    }

    public string HardwareResetButtonTooltip
    {
      get
      {
        return L("ViewModel.TriggerSettingsTabViewModel.Tooltip.HardwareReset");
      }
    }

    /// <summary>
    /// Sends the alarm configuration call with the camera login and HTTP port; the status text
    /// updates only when the call reports success. Errors show a dialog whose title depends on the
    /// exception type, and the returns inside the catch blocks still run the finally block that
    /// restores the UI.
    /// </summary>
    [RelayCommand]
    public async Task ResetCleanSettings(Avalonia.Controls.Button btn)
    {
      var parent = ResolveParentWindow(btn);

      log.Info("Resetting camera trigger capture settings...");
      try
      {
        this.IsRunningTrigSequence = true;
        UiControlsEnabled = false;
        SetMainWindowBusy(true);
        var portSettings = await App.ModelServices.FetchPortSettings();
        bool success = await HttpServices.ConfigureAlarmSettings(App.ModelServices.Login.Ip,
                                            App.ModelServices.Login.Uname,
                                            App.ModelServices.Login.Pswd,
                                            portSettings.Http,
                                            300);
        if (success)
        {
          UpdateActionStatusText("ViewModel.TriggerSettingsTabViewModel.Status.ResetTriggerSettings");
        }
      }
      catch (DalsanixException ex)
      {
        await ShowErrorAsync(ex, parent, L("ViewModel.TriggerSettingsTabViewModel.Title.ResetCleanSettingsError"));
        return;
      }
      catch (FailedToCommunicateException fex)
      {
        await ShowErrorAsync(fex, parent);
        return;
      }
      catch (Exception ex)
      {
        await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.GenericError"));
      }
      finally
      {
        this.IsRunningTrigSequence = false;
        UiControlsEnabled = true;
        SetMainWindowBusy(false);
      }

    }

    /// <summary>
    /// Command path: while a cooldown is active, CanTriggerWithCooldown keeps this button disabled.
    /// </summary>
    [RelayCommand(CanExecute = "CanTriggerWithCooldown")]
    public async Task TriggerSelfClean(Avalonia.Controls.Button btn)
    {
      await RunSelfCleanTrigger(ResolveParentWindow(btn));
    }

    /// <summary>
    /// Called directly rather than through the command, so it checks the cooldown itself and
    /// silently returns while a sequence or its delay is still running.
    /// </summary>
    public async Task TriggerSelfCleanFromLiveView(Window parent)
    {
      if (IsTriggerCooldown)
      {
        return;
      }

      await RunSelfCleanTrigger(parent);
    }


    /// <summary>
    /// Asks for confirmation first; any result other than Ok ends without a camera call. After the
    /// sequence it waits 2000 ms before the cooldown ends.
    /// </summary>
    [RelayCommand(CanExecute = "CanTriggerWithCooldown")]
    public async Task TriggerLedPowerToggle(Avalonia.Controls.Button btn)
    {
      if (await MessageBox.Show(ResolveParentWindow(btn), L("ViewModel.TriggerSettingsTabViewModel.Message.LedPowerToggleConfirm"), L("ViewModel.TriggerSettingsTabViewModel.Title.LedPowerToggleConfirm"), MessageBox.MessageBoxButtons.OkCancel) != MessageBox.MessageBoxResult.Ok)
      {
        return;
      }

      await this.RunTriggerAction(
          btn,
          "Issuing LED Power Mode Toggle trigger sequence...",
          () => App.ModelServices.ConfigureAlarmLEDToggle(),
          () => App.ModelServices.IssueSingleTrigger(),
          () => App.ModelServices.ConfigureAlarmSelfClean(),
          "ViewModel.TriggerSettingsTabViewModel.Status.LedPowerToggleTriggered",
          2000);
    }


    /// <summary>
    /// Same sequence shape as the LED power toggle, but without a confirmation prompt.
    /// </summary>
    [RelayCommand(CanExecute = "CanTriggerWithCooldown")]
    public async Task TriggerLedShutoffToggle(Avalonia.Controls.Button btn)
    {
      await this.RunTriggerAction(
          btn,
          "Issuing LED Shutoff/LED ON trigger sequence...",
          () => App.ModelServices.ConfigureAlarmLEDOnOff(),
          () => App.ModelServices.IssueSingleTrigger(),
          () => App.ModelServices.ConfigureAlarmSelfClean(),
          "ViewModel.TriggerSettingsTabViewModel.Status.LedShutoffToggleTriggered",
          2000);
    }

    /// <summary>
    /// Confirmed like the LED power toggle, and holds the longest cooldown, 4500 ms, after the
    /// sequence.
    /// </summary>
    [RelayCommand(CanExecute = "CanTriggerWithCooldown")]
    public async Task TriggerHardwareReset(Avalonia.Controls.Button btn)
    {
      if (await MessageBox.Show(ResolveParentWindow(btn), L("ViewModel.TriggerSettingsTabViewModel.Message.HardwareResetConfirm"), L("ViewModel.TriggerSettingsTabViewModel.Title.HardwareResetConfirm"), MessageBox.MessageBoxButtons.OkCancel) != MessageBox.MessageBoxResult.Ok)
      {
        return;
      }

      await this.RunTriggerAction(
          btn,
          "Issuing hardware reset trigger sequence...",
          () => App.ModelServices.ConfigureAlarmHardwareReset(),
          () => App.ModelServices.IssueSingleTrigger(),
          () => App.ModelServices.ConfigureAlarmSelfClean(),
          "ViewModel.TriggerSettingsTabViewModel.Status.HardwareResetTriggered",
          4500);
    }

    /// <summary>
    /// Returns true when the gate is evaluated and, where the gate allows, the settings are fetched
    /// and synced to the fields. Any exception, including one from a version string with too few
    /// dot-separated parts, is logged and gives false without a dialog.
    /// </summary>
    public async Task<bool> FetchTriggerSettingsAsync()
    {

      bool success = false;
      try
      {
        string camSoftwareVer = ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DevInfoTabVm.GeneralCamSettings.SoftWareInfo;

        // Example: if the ninth dot-separated part is "2910", fwDateMonth becomes "29", which
        // parses to 29, below 31.
        var camSoftwareVerElements = camSoftwareVer.Split('.');
        string camBuildNumber = camSoftwareVerElements[2];
        int fwMinYear;
        // Only the first two characters are compared, as in the import gate.
        string fwDateMonth = camSoftwareVerElements[8];
        if (fwDateMonth.Length > 2) fwDateMonth = fwDateMonth.Substring(0, 2);

        // Only Hisilicon cameras whose two-character field parses below 31 skip the fetch; other
        // camera types, and fields that don't parse, go on to the fetch.
        if ((App.ModelServices.CameraType.Id == Constants.DalsanixTypeId.Hisilicon) &&
          int.TryParse(fwDateMonth, out fwMinYear) &&
          fwMinYear < 31)
        {
          log.Info("Trigger settings fetch not executed - feature not available on camera FW " + camSoftwareVer);
          // Disabling both features also switches their tooltips to the disabled text.
          this.TimedCleanFeatureEnabled = false;
          this.ScheduledCleanFeatureEnabled = false;
        }
        else
        {
          log.Info("Fetching trigger settings from camera...");
          this.TimedCleanFeatureEnabled = true;
          this.ScheduledCleanFeatureEnabled = true;
          var portSettings = await App.ModelServices.FetchPortSettings();

          // Up to three attempts; a null result is replaced with an empty settings object rather
          // than keeping the previous one.
          this.TriggerSettings = await this.ExecuteHttpWithRetryAsync(
            () => HttpServices.FetchSelfCleanSettings(
              App.ModelServices.Login.Ip,
              App.ModelServices.Login.Uname,
              App.ModelServices.Login.Pswd,
              portSettings.Http),
            "Fetch self-clean settings") ?? new TriggerSettings();
          SyncUIParams();
        }
        // Reached on both branches, so a skipped fetch still counts as success.
        success = true;
      }
      catch (FailedToCommunicateException fex)
      {
        log.Error(fex.Message);
      }
      catch (BeldaVo.DalsanixException ex)
      {
        log.Error(ex.Message);
      }
      catch (Exception ex)
      {
        log.Error(ex.Message);
      }
      return success;
    }
    /// <summary>
    /// Reloads the settings from the camera. FetchTriggerSettingsAsync handles its own errors, so a
    /// failed fetch only reaches the log and leaves the status text unchanged.
    /// </summary>
    [RelayCommand]
    public async Task RefreshTimerSettings(Avalonia.Controls.Button btn = null)
    {
      var parent = ResolveParentWindow(btn);

      try
      {
        SetMainWindowBusy(true);
        UiControlsEnabled = false;
        if (await FetchTriggerSettingsAsync())
        {
          this.SyncUIParams();
          UpdateActionStatusText("ViewModel.TriggerSettingsTabViewModel.Status.TriggerSettingsFetched");
        }
      }
      catch (Exception ex)
      {
        await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.GenericError"));
      }
      finally
      {
        UiControlsEnabled = true;
        SetMainWindowBusy(false);
      }

    }
    /// <summary>
    /// Validates the interval, pushes the fields into TriggerSettings, sends them, then reads them
    /// back so the fields show what the camera holds. Invalid input surfaces as a
    /// UserInputException dialog.
    /// </summary>
    [RelayCommand]
    public async Task ApplyTimerSettings(Avalonia.Controls.Button btn = null)
    {
      var parent = ResolveParentWindow(btn);

      try
      {
        SetMainWindowBusy(true);
        UiControlsEnabled = false;
        // IsTriggerInputValid either returns true or throws, so control only passes this check
        // with valid input.
        if (this.IsTriggerInputValid())
        {

          var portSettings = await App.ModelServices.FetchPortSettings();

          // With false, values flow from the fields into the settings; this must run before the
          // send, or the camera receives the previously fetched values.
          this.SyncUIParams(false);

          bool trigSettingsApplied = await HttpServices.ApplySelfCleanSettingsAsync(App.ModelServices.Login.Ip,
                                          App.ModelServices.Login.Uname,
                                          App.ModelServices.Login.Pswd,
                                          this.TriggerSettings,
                                          portSettings.Http);
          // The read-back happens even when the apply reports failure, so the fields revert to the
          // camera's values.
          if (await FetchTriggerSettingsAsync())
          {
            this.SyncUIParams();
          }
          if (trigSettingsApplied)
          {
            UpdateActionStatusText("ViewModel.TriggerSettingsTabViewModel.Status.TriggerSettingsApplied");
          }
        }

      }
      catch (UserInputException ex)
      {
        await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.UserInputError"));
      }
      catch (Exception ex)
      {
        await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.GenericError"));
      }
      finally
      {
        UiControlsEnabled = true;
        SetMainWindowBusy(false);
      }

    }

    /// <summary>
    /// Applies externally supplied settings only on NDAA cameras or on Hisilicon cameras whose
    /// field parses to 31 or more; other cameras report success without sending anything. The
    /// passed object is modified in place before it is sent. Errors show a dialog and return false.
    /// </summary>
    public async Task<bool> ImportTriggerSettings(BeldaVo.TriggerSettings settings)
    {
      bool success = false;
      try
      {
        string camSoftwareVer = ((MainWindowViewModel)App.WindowManager.MainView.DataContext).DevInfoTabVm.GeneralCamSettings.SoftWareInfo;

        // A short version string gives an empty date, which fails the gate below.
        string fwDate = camSoftwareVer.Split('.').ElementAtOrDefault(8) ?? string.Empty;
        string fwDateMonth = fwDate;
        if (fwDate.Length > 2) fwDateMonth = fwDate.Substring(0, 2);

        if (App.ModelServices.CameraType.Id == Constants.DalsanixTypeId.NDAA || ((App.ModelServices.CameraType.Id == Constants.DalsanixTypeId.Hisilicon) && int.TryParse(fwDateMonth, out int fwMinYear) && fwMinYear >= 31))
        {
          // Null settings give false only on supported cameras; on other cameras the else branch
          // reports success even for null.
          if (settings == null) return false;

          log.Info("Importing trigger settings...");
          var portSettings = await App.ModelServices.FetchPortSettings();

          // A slot with a negative hour or minute is disabled; it is sent as -1, as the tab
          // sends an unticked slot.
          if (settings.TimeOneHours < 0 || settings.TimeOneMinutes < 0) settings.TimeOneHours = settings.TimeOneMinutes = -1;
          if (settings.TimeTwoHours < 0 || settings.TimeTwoMinutes < 0) settings.TimeTwoHours = settings.TimeTwoMinutes = -1;
          if (settings.TimeThreeHours < 0 || settings.TimeThreeMinutes < 0) settings.TimeThreeHours = settings.TimeThreeMinutes = -1;

          success = await HttpServices.ApplySelfCleanSettingsAsync(App.ModelServices.Login.Ip,
                                          App.ModelServices.Login.Uname,
                                          App.ModelServices.Login.Pswd,
                                          settings,
                                          portSettings.Http);
          // The refetch updates the fields and the status whether or not the apply succeeded; the
          // return value reflects only the apply.
          if (await FetchTriggerSettingsAsync())
          {
            this.SyncUIParams();
            UpdateActionStatusText("ViewModel.TriggerSettingsTabViewModel.Status.TriggerSettingsImported");
          }

        }
        else
        {
          success = true;
        }
      }
      catch (Exception ex)
      {
        await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.GenericError"));
        log.Error(ex.Message);
      }
      return success;
    }

    /// <summary>
    /// Overload for button-driven commands; it resolves the button's window and delegates.
    /// </summary>
    private async Task RunTriggerAction(Avalonia.Controls.Button btn, string logMessage, Func<Task> configureFunc, Func<Task<bool>> triggerFunc, Func<Task> postTriggerFunc, string statusKey, int postTriggerDelayMs)
    {
      await RunTriggerAction(ResolveParentWindow(btn), logMessage, configureFunc, triggerFunc, postTriggerFunc, statusKey, postTriggerDelayMs);
    }

    /// <summary>
    /// Runs the configure step, then the single trigger, then the optional post-trigger step, each
    /// awaited in turn. An exception skips the remaining steps and shows a dialog. The status key
    /// is shown only when the trigger returned true.
    /// </summary>
    private async Task RunTriggerAction(Window parent, string logMessage, Func<Task> configureFunc, Func<Task<bool>> triggerFunc, Func<Task> postTriggerFunc, string statusKey, int postTriggerDelayMs)
    {
      // A null parent falls back to the main window for the error dialog.
      var parentWindow = parent ?? App.WindowManager.MainView;
      log.Info(logMessage);
      try
      {
        // Setting the cooldown first disables all four trigger commands before any camera call.
        IsTriggerCooldown = true;
        IsRunningTrigSequence = true;
        UiControlsEnabled = false;
        SetMainWindowBusy(true);
        await configureFunc();
        bool res = await triggerFunc();
        if (postTriggerFunc != null)
        {
          await postTriggerFunc();
        }
        if (res && !string.IsNullOrWhiteSpace(statusKey))
        {
          UpdateActionStatusText(statusKey);
        }
      }
      catch (Exception ex)
      {
        log.Error(ex.Message);
        await ShowErrorAsync(ex, parentWindow, L("Common.MessageBoxTitle.GenericError"));
      }
      finally
      {
        // The delay runs inside finally, so the cooldown also holds after a failure; for example,
        // a hardware reset keeps the buttons disabled for 4.5 s after its sequence ends.
        if (postTriggerDelayMs > 0)
        {
          await System.Threading.Tasks.Task.Delay(postTriggerDelayMs);
        }
        IsTriggerCooldown = false;
        IsRunningTrigSequence = false;
        UiControlsEnabled = true;
        SetMainWindowBusy(false);
      }
    }

    /// <summary>
    /// The post-trigger step repeats the self-clean alarm configuration, and the sequence keeps a
    /// 1000 ms cooldown.
    /// </summary>
    private Task RunSelfCleanTrigger(Window parent)
    {
      return this.RunTriggerAction(
          parent,
          "Issuing self-clean trigger...",
          () => App.ModelServices.ConfigureAlarmSelfClean(),
          () => App.ModelServices.IssueSingleTrigger(),
          () => App.ModelServices.ConfigureAlarmSelfClean(),
          "ViewModel.TriggerSettingsTabViewModel.Status.SelfCleanTriggered",
          1000);
    }

    /// <summary>
    /// Runs the specified HTTP action with a limited number of retries for timeout or transient network failures.
    /// </summary>
    /// <typeparam name="T">Result type of the HTTP operation.</typeparam>
    /// <param name="action">Function that executes the HTTP request.</param>
    /// <param name="operationName">Friendly name of the operation used for logging.</param>
    /// <returns>Result returned by the operation.</returns>
    private async Task<T> ExecuteHttpWithRetryAsync<T>(Func<Task<T>> action, string operationName)
    {
      // Trace with three attempts: attempt 1 fails, wait 250 ms; attempt 2 fails, wait 500 ms;
      // attempt 3 is not caught by the filter, so its exception reaches the caller.
      int maxAttempts = DefaultRetryAttempts;
      for (int attempt = 1; attempt <= maxAttempts; attempt++)
      {
        try
        {
          return await action();
        }
        catch (Exception ex) when (attempt < maxAttempts)
        {
          // Index attempt-1 selects the delay; past the end of the table the last entry is reused.
          int delay = attempt - 1 < DefaultRetryDelaysMs.Length ? DefaultRetryDelaysMs[attempt - 1] : DefaultRetryDelaysMs[^1];
          log.Warn(ex, $"{operationName} failed on attempt {attempt}. Retrying in {delay}ms.");
          await Task.Delay(delay);
        }
      }
      return await action();
    }

    /// <summary>
    /// Only the cooldown flag gates the trigger commands; IsRunningTrigSequence and
    /// UiControlsEnabled are not consulted.
    /// </summary>
    private bool CanTriggerWithCooldown() => !IsTriggerCooldown;
    /// <summary>
    /// true copies TriggerSettings into the bindable fields; false copies the fields back into
    /// TriggerSettings.
    /// </summary>
    private void SyncUIParams(bool updateOnPull = true)
    {

      if (updateOnPull)
      {
        this.TimedCleanInput = TriggerSettings.TimeInterval.ToString();
        // A negative hour or minute marks the slot as disabled and leaves its TimeSpan at its
        // previous value. Example: 7 and 30 gives an enabled slot at 07:30.
        if (TriggerSettings.TimeOneHours < 0 || TriggerSettings.TimeOneMinutes < 0)
        {
          this.ScheduledClean1Enabled = false;
        }
        else
        {
          this.ScheduledClean1Enabled = true;
          this.ScheduledClean1 = new TimeSpan(TriggerSettings.TimeOneHours, TriggerSettings.TimeOneMinutes, 0);
        }
        if (TriggerSettings.TimeTwoHours < 0 || TriggerSettings.TimeTwoMinutes < 0)
        {
          this.ScheduledClean2Enabled = false;
        }
        else
        {
          this.ScheduledClean2Enabled = true;
          this.ScheduledClean2 = new TimeSpan(TriggerSettings.TimeTwoHours, TriggerSettings.TimeTwoMinutes, 0);
        }
        if (TriggerSettings.TimeThreeHours < 0 || TriggerSettings.TimeThreeMinutes < 0)
        {
          this.ScheduledClean3Enabled = false;
        }
        else
        {
          this.ScheduledClean3Enabled = true;
          this.ScheduledClean3 = new TimeSpan(TriggerSettings.TimeThreeHours, TriggerSettings.TimeThreeMinutes, 0);
        }
      }
      else
      {
        // Nothing is written when the interval text doesn't parse, slot values included.
        if (Int32.TryParse(this.TimedCleanInput, out int val))
        {
          TriggerSettings.TimeInterval = val;
          // Hours and Minutes take the time-of-day components, so 07:30 becomes 7 and 30; a
          // disabled slot becomes -1 and -1.
          TriggerSettings.TimeOneHours = ScheduledClean1Enabled ? ScheduledClean1.Hours : -1;
          TriggerSettings.TimeOneMinutes = ScheduledClean1Enabled ? ScheduledClean1.Minutes : -1;
          TriggerSettings.TimeTwoHours = ScheduledClean2Enabled ? ScheduledClean2.Hours : -1;
          TriggerSettings.TimeTwoMinutes = ScheduledClean2Enabled ? ScheduledClean2.Minutes : -1;
          TriggerSettings.TimeThreeHours = ScheduledClean3Enabled ? ScheduledClean3.Hours : -1;
          TriggerSettings.TimeThreeMinutes = ScheduledClean3Enabled ? ScheduledClean3.Minutes : -1;
        }
      }

    }
    /// <summary>
    /// Returns true or throws a UserInputException with a localized message, which callers catch to
    /// show the input error. Example: "0" or "1441" fails the range check, and "abc" fails the
    /// parse.
    /// </summary>
    private bool IsTriggerInputValid()
    {
      bool success = false;

      if (Int32.TryParse(this.TimedCleanInput, out var interval))
      {
        if (interval > 0 && interval <= 1440)
        {
          success = true;
        }
        else
        {
          throw new UserInputException(L("ViewModel.TriggerSettingsTabViewModel.Validation.TriggerIntervalOutOfRange"));
        }
      }
      else
      {
        throw new UserInputException(L("ViewModel.TriggerSettingsTabViewModel.Validation.TriggerIntervalInvalid"));
      }

      return success;
    }

  }
}
