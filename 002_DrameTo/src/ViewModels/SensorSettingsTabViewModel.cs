/*
 * Loads a camera's sensor settings through CameraServices, spreads them over bindable properties,
 * and on apply copies those properties back into the same SensorSettings object before sending it.
 * UpdateSensorSettingsParams moves camera data into the properties, and FetchSensorSettingsParams
 * moves the properties back, so CamSensorSettings is the state both directions share. Change
 * handlers keep HLC and BLC from both being on and turn WDR off while stream 1 runs at 60 FPS. Two
 * suppress flags stop a handler from reacting to its own writes. The shutter choices depend on WDR
 * and on the video system read from the device settings tab.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Helpers;
using DrameTo.Models;
using DrameTo.Views;
using NLog;
using BeldaVo;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DrameTo.ViewModels;

public partial class SensorSettingsTabViewModel : ViewModelBase
{
    /// <summary>
    /// Errors caught on the fetch and apply paths are logged here instead of being rethrown.
    /// </summary>
    private Logger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Set from App.ModelServices in the constructor. Refresh, apply and FetchActualWdrEnabledAsync
    /// go through this reference, while ImportSensorSettings calls App.ModelServices directly.
    /// </summary>
    [ObservableProperty]
    private CameraServices modelServices;

    /// <summary>
    /// When true, defog, anti-shake and the two thresholds are read from and written to the camera.
    /// When false, they are held at -1 in both directions. Nothing in this class sets it.
    /// </summary>
    [ObservableProperty]
    private bool isHisiCamType;

    /// <summary>
    /// Holds the last settings fetched from the camera. Apply edits this same object in place, so
    /// any fields the tab does not expose keep their fetched values.
    /// </summary>
    [ObservableProperty]
    private SensorSettings camSensorSettings = new SensorSettings();

    /// <summary>
    /// Cleared while a refresh or apply runs and restored in their finally blocks, so the buttons
    /// come back even after an error.
    /// </summary>
    [ObservableProperty]
    private bool sensorSettingsButtonsEnabled = true;

    // General
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShutterSpeedItems))]
    private bool wdrEnabled;

    [ObservableProperty]
    private bool hlcEnabled;

    [ObservableProperty]
    private bool blcEnabled;

    [ObservableProperty]
    private bool defogEnabled;

    /// <summary>
    /// Set on each load: 0 for Hisi cameras and -1 for others.
    /// </summary>
    [ObservableProperty]
    private int minDefogValue;

    [ObservableProperty]
    private bool antishakeEnabled;

    /// <summary>
    /// Stays at -1 until a Hisi camera is loaded; for other cameras, apply writes -1 back.
    /// </summary>
    [ObservableProperty]
    private int dayNightThreshold;

    [ObservableProperty]
    private int nightDayThreshold;

    // Exposure
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShutterLabel))]
    [NotifyPropertyChangedFor(nameof(GainLabel))]
    [NotifyPropertyChangedFor(nameof(IsExposureModeAuto))]
    [NotifyPropertyChangedFor(nameof(IsExposureModeAutoOrShutterPriority))]
    private int? expMode;

    [ObservableProperty]
    private ObservableCollection<int?> expModeItems = new ObservableCollection<int?>();

    [ObservableProperty]
    private ObservableCollection<int> meterAreaItems = new ObservableCollection<int>();

    [ObservableProperty]
    private string shutterSpeed = string.Empty;

    [ObservableProperty]
    private string fixedShutter = string.Empty;

    [ObservableProperty]
    private string maxShutter = string.Empty;

    // White Balance
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsWbManualMode))]
    private int? wbMode;

    [ObservableProperty]
    private ObservableCollection<int?> whiteBalanceModeItems = new ObservableCollection<int?>();

    // Image
    [ObservableProperty]
    private ObservableCollection<int> sceneItems = new ObservableCollection<int>();

    [ObservableProperty]
    private ObservableCollection<int> mirrorItems = new ObservableCollection<int>();

    // Day/Night
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDayNightAuto))]
    private int? dnMode;

    [ObservableProperty]
    private ObservableCollection<int?> dayNightModeItems = new ObservableCollection<int?>();

    /// <summary>
    /// Lists and defaults are set before any fetch, so bindings have values while the tab is still
    /// empty. DnMode stays null until the first load.
    /// </summary>
    public SensorSettingsTabViewModel()
    {
        this.ModelServices = App.ModelServices;

        this.CamSensorSettings = new SensorSettings();

        this.ExpModeItems = new ObservableCollection<int?> { 0, 1, 2 };
        this.MeterAreaItems = new ObservableCollection<int> { 4, 0, 1 };
        this.WhiteBalanceModeItems = new ObservableCollection<int?> { 0, 1, 2, 3, 4, 9 };
        this.SceneItems = new ObservableCollection<int> { 1, 0 };
        this.MirrorItems = new ObservableCollection<int> { 0, 1, 2, 3 };
        this.DayNightModeItems = new ObservableCollection<int?> { 0, 1, 2, 3 };

        // default values
        this.WdrEnabled = false;
        this.HlcEnabled = false;
        this.BlcEnabled = false;
        this.DefogEnabled = false;
        this.AntishakeEnabled = false;
        this.ExpMode = 0;
        this.WbMode = 0;
        // The -1 start value is also the reference the first threshold ordering check in
        // UpdateSensorSettingsParams compares against.
        this.DayNightThreshold = -1;
        this.NightDayThreshold = -1;
    }

    /// <summary>
    /// Rebuilt on every read, and each read can also snap FixedShutter and MaxShutter into range.
    /// WdrEnabled notifies this property, so toggling WDR makes the view read it again.
    /// </summary>
    public ObservableCollection<string> ShutterSpeedItems => GetShutterSpeedItems(this.WdrEnabled);

    public bool IsExposureModeAuto => this.ExpMode == 0;

    /// <summary>
    /// Mode 2 is grouped with auto for the controls that both modes share.
    /// </summary>
    public bool IsExposureModeAutoOrShutterPriority => this.ExpMode == 0 || this.ExpMode == 2;

    /// <summary>
    /// With ExpMode 0 the shutter value is a maximum; in any other mode it is fixed. GainLabel
    /// makes the same choice.
    /// </summary>
    public string ShutterLabel => L(this.ExpMode == 0 ? "View.SensorSettingsTab.Lbl_MaxShutter" : "View.SensorSettingsTab.Lbl_FixedShutter");

    public string GainLabel => L(this.ExpMode == 0 ? "View.SensorSettingsTab.Lbl_MaxGain" : "View.SensorSettingsTab.Lbl_FixedGain");

    public bool IsWbManualMode => this.WbMode == 9;

    public bool IsDayNightAuto => this.DnMode == 0;

    public string RefreshSensorSettingsButtonTooltip => L("ViewModel.SensorSettingsTabViewModel.Tooltip.RefreshSensorSettings");

    public string ApplySensorSettingsButtonTooltip => L("ViewModel.SensorSettingsTabViewModel.Tooltip.ApplySensorSettings");

    [RelayCommand]
    public async Task RefreshSensorSettingsButtonPressedAsync()
    {
        // The parent is resolved before the try block so the error dialogs have an owner whichever
        // step fails.
        Window? parent = ResolveParentWindow(null);

        try
        {
            SetMainWindowBusy(true);
            this.SensorSettingsButtonsEnabled = false;

            // FetchSensorSettingsAsync catches and logs its own errors and returns false, so a
            // failed fetch ends without a status update.
            bool success = await FetchSensorSettingsAsync();

            if (success)
            {
                UpdateActionStatusText("ViewModel.SensorSettingsTabViewModel.Status.SensorSettingsFetched");
            }
        }
        catch (FailedToCommunicateException e)
        {
            await DrameTo.Views.MessageBox.Show(parent, e.Message, "Communication Error", DrameTo.Views.MessageBox.MessageBoxButtons.Ok);
        }
        catch (DalsanixException e)
        {
            await DrameTo.Views.MessageBox.Show(parent, e.Message, L("Common.MessageBoxTitle.CameraError"), DrameTo.Views.MessageBox.MessageBoxButtons.Ok);
        }
        catch (Exception e)
        {
            await DrameTo.Views.MessageBox.Show(parent, e.Message, "Generic Error", DrameTo.Views.MessageBox.MessageBoxButtons.Ok);
        }
        finally
        {
            this.SensorSettingsButtonsEnabled = true;
            SetMainWindowBusy(false);
        }
    }

    /// <summary>
    /// Replaces CamSensorSettings with a fresh copy and pushes it into the properties with the 60
    /// FPS rule enforced. Any exception, including a shutter index outside the constants list, is
    /// logged and gives false.
    /// </summary>
    public async Task<bool> FetchSensorSettingsAsync()
    {
        log.Info("Fetching sensor settings from camera...");
        bool success = false;

        try
        {
                this.CamSensorSettings = await this.ModelServices.FetchSensorSettings();
                UpdateSensorSettingsParams(true);
                success = true;
            }
        catch (FailedToCommunicateException e)
        {
            log.Error(e.Message);
        }
        catch (DalsanixException e)
        {
            log.Error(e.Message);
        }
        catch (Exception e)
        {
            log.Error(e.Message);
        }

        return success;
    }

    [RelayCommand]
    public async Task PushSensorSettingsButtonPressedAsync(Button? btn = null)
    {
        try
        {
            SetMainWindowBusy(true);
            this.SensorSettingsButtonsEnabled = false;

            // PushSensorSettingsAsync shows its own error dialogs, so only success is handled
            // here.
            if (await PushSensorSettingsAsync(btn))
            {
                string message = L("ViewModel.SensorSettingsTabViewModel.Status.SensorSettingsApplied");
                UpdateActionStatusText("ViewModel.SensorSettingsTabViewModel.Status.SensorSettingsApplied");
                log.Info(message);
            }
        }
        catch
        {
            // No-op: button state reset is in finally.
        }
        finally
        {
            this.SensorSettingsButtonsEnabled = true;
            SetMainWindowBusy(false);
        }
    }

    public async Task<bool> PushSensorSettingsAsync(Button? btn = null)
    {
        bool success = false;
        Window? parent = ResolveParentWindow(btn);

        try
        {
            // Must run before the apply call, because it writes the tab's current values into
            // CamSensorSettings, which is the object that gets sent.
            FetchSensorSettingsParams();
            success = await this.ModelServices.ApplySensorSettings(this.CamSensorSettings);
        }
        catch (FailedToCommunicateException e)
        {
            string message = "Failed to reach camera on Apply Sensor Settings: " + e.Message;
            log.Error(message);

            await DrameTo.Views.MessageBox.Show(parent, e.Message, "Apply Sensor Settings Error", DrameTo.Views.MessageBox.MessageBoxButtons.Ok);
        }
        catch (Exception e)
        {
            string message = "Failed to reach camera on Apply Sensor Settings: " + e.Message;
            log.Error(message);

            await DrameTo.Views.MessageBox.Show(parent, e.Message, "Apply Sensor Settings Error", DrameTo.Views.MessageBox.MessageBoxButtons.Ok);
        }

        return success;
    }

    /// <summary>
    /// Example: with videoSystem 1, WDR on and FixedShutter "1/10", the method returns the
    /// 1/25-based list and moves FixedShutter to "1/25". A MaxShutter of "1/2000" becomes "1/500".
    /// Values already in the list are left alone.
    /// </summary>
    public ObservableCollection<string> GetShutterSpeedItems(bool wdrEnabled)
    {
        ObservableCollection<string> ret;

        var viewModel = App.WindowManager.MainView?.DataContext as MainWindowViewModel;

        // If any link in this chain is missing, for example before the main window has a data
        // context, the value falls back to 0 and so to the 1/30-based lists.
        int videoSystem = viewModel?.DeviceSettingsTabVm?.CvbsSettings?.VideoSystem ?? 0;

        if (wdrEnabled)
        {
            string currentFixedShutterVal = this.FixedShutter;
            string currentMaxShutterVal = this.MaxShutter;

            ret = videoSystem == 0 ? 
                    new ObservableCollection<string>() { "1/30", "1/60", "1/120", "1/125", "1/150", "1/200", "1/250", "1/500" } :
                    new ObservableCollection<string>() { "1/25", "1/50", "1/100", "1/125", "1/150", "1/200", "1/250", "1/500" };

            // The WDR lists run from the frame-rate shutter to 1/500, so a slower selection moves
            // up to the slowest entry and a faster one moves down to 1/500.
            if (currentFixedShutterVal == "1/5" || 
                currentFixedShutterVal == "1/10" || 
                currentFixedShutterVal == "1/12.5" || 
                currentFixedShutterVal == "1/15" || 
                currentFixedShutterVal == "1/20")
            {
                this.FixedShutter = videoSystem == 0 ? "1/30" :  "1/25";
            }
            else if (currentFixedShutterVal == "1/1000" ||
                currentFixedShutterVal == "1/2000" ||
                currentFixedShutterVal == "1/5000" ||
                currentFixedShutterVal == "1/10000" ||
                currentFixedShutterVal == "1/20000")
            {
                this.FixedShutter = "1/500";
            }

            if (currentMaxShutterVal == "1/5" ||
                currentMaxShutterVal == "1/10" ||
                currentMaxShutterVal == "1/12.5" ||
                currentMaxShutterVal == "1/15" ||
                currentMaxShutterVal == "1/20")
            {
                this.MaxShutter = videoSystem == 0 ? "1/30" : "1/25";
            }
            else if (currentMaxShutterVal == "1/1000" ||
                currentMaxShutterVal == "1/2000" ||
                currentMaxShutterVal == "1/5000" ||
                currentMaxShutterVal == "1/10000" ||
                currentMaxShutterVal == "1/20000")
            {
                this.MaxShutter = "1/500";
            }
        }
        else
        {
            string currentFixedShutterVal = this.FixedShutter;
            string currentMaxShutterVal = this.MaxShutter;

            ret = videoSystem == 0 ? 
                    new ObservableCollection<string>() { "1/5", "1/10", "1/12.5", "1/15", "1/20", "1/30", "1/60", "1/120", "1/125", "1/150", "1/200", "1/250", "1/500", "1/1000", "1/2000", "1/5000", "1/10000", "1/20000" } :
                    new ObservableCollection<string>() { "1/5", "1/10", "1/12.5", "1/15", "1/20", "1/25", "1/50", "1/100", "1/125", "1/150", "1/200", "1/250", "1/500", "1/1000", "1/2000", "1/5000", "1/10000", "1/20000" };

            // The full lists hold every value the WDR branch can leave behind, so the current
            // selections are written back unchanged.
            this.FixedShutter = currentFixedShutterVal;
            this.MaxShutter = currentMaxShutterVal;
        }

        return ret;
    }

    /// <summary>
    /// Returns the position of str in Constants.AvailableShutterSpeedItems. This is the same list
    /// UpdateSensorSettingsParams indexes on load, so load and apply share one mapping. A string
    /// not in the list gives -1.
    /// </summary>
    public int GetShutterIndex(string str)
    {
        bool UnrecognizedShutter = !Constants.AvailableShutterSpeedItems.Any(s => s == str);

        if (UnrecognizedShutter)
        {
            return -1;
        }
        
        string strFromAvailableItems = Constants.AvailableShutterSpeedItems.First(s => s == str);
        return Constants.AvailableShutterSpeedItems.IndexOf(strFromAvailableItems);
    }

    /// <summary>
    /// Sends an imported settings object directly, bypassing the tab's properties, then reloads
    /// from the camera so the tab shows the result. Returns false at once on null.
    /// </summary>
    public async Task<bool> ImportSensorSettings(SensorSettings settings)
    {
        if (settings == null) return false;

        // For the NDAA camera type, both thresholds in the imported object are overwritten with -1
        // before sending. This changes the caller's object.
        if (App.ModelServices.CameraType.Id == Constants.DalsanixTypeId.NDAA)
        {
            settings.DayNightSettings.DayNightThreshold = -1;
            settings.DayNightSettings.NightDayThreshold = -1;
        }

        bool success = false;
        Window? parent = ResolveParentWindow(null);

        try
        {
            success = await App.ModelServices.ApplySensorSettings(settings);
        }
        catch (FailedToCommunicateException ex)
        {
            
            await DrameTo.Views.MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.ConnectionError"), DrameTo.Views.MessageBox.MessageBoxButtons.Ok);
            log.Error(ex.Message);
        }
        catch (DalsanixException ex)
        {
            await DrameTo.Views.MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.CameraError"), DrameTo.Views.MessageBox.MessageBoxButtons.Ok);
            log.Error(ex.Message);
        }
        catch (Exception ex)
        {
            await DrameTo.Views.MessageBox.Show(parent, ex.Message, "Generic Error", DrameTo.Views.MessageBox.MessageBoxButtons.Ok);
            log.Error(ex.Message);
        }

        // The settings are re-read even after a failed apply so the tab shows what the camera
        // really holds. The status text is set only on success.
        await FetchSensorSettingsAsync();
        if (success)
        {
            UpdateActionStatusText("ViewModel.SensorSettingsTabViewModel.Status.SensorSettingsImported");
        }
        return success;
    }

    private bool suppressHlcBlcChangedHandler = false;

    private bool suppressWdrChangedHandler = false;

    /// <summary>
    /// Only switching WDR on is checked. The check is posted to the UI thread, so the setter
    /// returns before the FPS query and the dialog run.
    /// </summary>
    partial void OnWdrEnabledChanged(bool value)
    {
        if (suppressWdrChangedHandler) return;
        if (!value) return;

        Dispatcher.UIThread.Post(async () =>
        {
            var viewModel = (MainWindowViewModel?)App.WindowManager.MainView?.DataContext;

            if (viewModel == null)
            {
                return;
            }

            // Uses the FPS the camera reports now. If that query returns null, the cached stream 1
            // setting is used instead.
            int? currentFps = await viewModel.StreamSettingsTabVm.FetchActualStream1FpsAsync();

            if (currentFps == null)
            {
                currentFps = viewModel.StreamSettingsTabVm.StreamSettings?.Data?[0]?.Fps;
            }

            if (currentFps != 60)
            {
                return;
            }

            await DrameTo.Views.MessageBox.Show(
                App.WindowManager.MainView,
                L("ViewModel.SensorSettingsTabViewModel.Message.WdrFpsConflict"),
                L("Common.MessageBoxTitle.SettingConflict"),
                DrameTo.Views.MessageBox.MessageBoxButtons.Ok);

            try
            {
                suppressWdrChangedHandler = true;
                // Clears both the property and the cached object, so a later apply cannot send WDR
                // on. The flag is held for the duration of this write.
                WdrEnabled = false;

                if (CamSensorSettings?.ImageEnhancementSettings != null)
                {
                    CamSensorSettings.ImageEnhancementSettings.WideDynamicSwitch = 0;
                }
            }
            finally
            {
                suppressWdrChangedHandler = false;
            }
        });
    }

    /// <summary>
    /// Reloads the settings with the WDR handler suppressed, so the reload never starts the FPS
    /// dialog. It passes false, so the 60 FPS rule is not applied and the result is what the camera
    /// holds. Returns null on any failure, including a missing ImageEnhancementSettings.
    /// </summary>
    public async Task<bool?> FetchActualWdrEnabledAsync()
    {
        try
        {
            suppressWdrChangedHandler = true;
            CamSensorSettings = await ModelServices.FetchSensorSettings();

            UpdateSensorSettingsParams(false);

            return CamSensorSettings.ImageEnhancementSettings.WideDynamicSwitch == 1;
        }
        catch
        {
            return null;
        }
        finally
        {
            suppressWdrChangedHandler = false;
        }
    }

    partial void OnHlcEnabledChanged(bool value)
    {
        // Only enabling matters here; turning HLC off leaves BLC as it is.
        if (suppressHlcBlcChangedHandler || !value) return;

        try
        {
            suppressHlcBlcChangedHandler = true;
            // Ensure mutual exclusivity: turning HLC on should turn BLC off
            this.BlcEnabled = false;
        }
        finally
        {
            suppressHlcBlcChangedHandler = false;
        }
    }

    partial void OnBlcEnabledChanged(bool value)
    {
        if (suppressHlcBlcChangedHandler || !value) return;

        try
        {
            suppressHlcBlcChangedHandler = true;
            // Ensure mutual exclusivity: turning BLC on should turn HLC off
            this.HlcEnabled = false;
        }
        finally
        {
            suppressHlcBlcChangedHandler = false;
        }
    }

    /// <summary>
    /// Each assignment below fires that property's change handler. With enforceMutex true, only the
    /// cached stream 1 FPS is checked, and the camera is not queried.
    /// </summary>
    private void UpdateSensorSettingsParams(bool enforceMutex)
    {
        // This assignment runs OnWdrEnabledChanged unless it is suppressed, so a refresh of a
        // camera with WDR on also runs the posted FPS check.
        WdrEnabled = this.CamSensorSettings.ImageEnhancementSettings.WideDynamicSwitch == 1;

        if (enforceMutex)
        {
            var viewModel = (MainWindowViewModel?)App.WindowManager.MainView?.DataContext;

            int? currentFps = viewModel?.StreamSettingsTabVm?.StreamSettings?.Data?[0]?.Fps;
            if (currentFps == 60 && WdrEnabled)
            {
                WdrEnabled = false;
                this.CamSensorSettings.ImageEnhancementSettings.WideDynamicSwitch = 0;
            }
        }

        // If the camera reports both switches as 1, HLC is set on first, then setting BLC on turns
        // HLC off, so the tab ends with only BLC on.
        HlcEnabled = this.CamSensorSettings.ImageEnhancementSettings.LightSuppressionSwitch == 1;
        BlcEnabled = this.CamSensorSettings.ImageEnhancementSettings.BacklightCompensationSwitch == 1;
        DefogEnabled = this.CamSensorSettings.ImageEnhancementSettings.DefoggingSwitch == 1;
        MinDefogValue = this.IsHisiCamType ? 0 : -1;

        AntishakeEnabled = this.CamSensorSettings.ImageEnhancementSettings.ElectronicImageStabilization == 1;

        int dayNight = this.IsHisiCamType ? this.CamSensorSettings.DayNightSettings.DayNightThreshold : -1;
        int nightDay = this.IsHisiCamType ? this.CamSensorSettings.DayNightSettings.NightDayThreshold : -1;
        // The view clamps each threshold against the other one as it arrives, so they are set in
        // the order that keeps night-to-day below day-to-night at every step.
        if (nightDay < DayNightThreshold)
        {
            // Example: with DayNightThreshold currently 50 and the camera sending 40 and 20,
            // night-to-day drops to 20 first, then day-to-night goes to 40.
            NightDayThreshold = nightDay;
            DayNightThreshold = dayNight;
        }
        else
        {
            // Example: with 50 current and the camera sending 80 and 60, day-to-night rises to 80
            // before night-to-day moves to 60.
            DayNightThreshold = dayNight;
            NightDayThreshold = nightDay;
        }

        WbMode = this.CamSensorSettings.WhiteBalanceSettings.Mode;

        ExpMode = this.CamSensorSettings.ExposureSettings.Mode;
        // The camera sends shutter positions as indexes into this list. An index outside it
        // throws, and the caller's catch handles it.
        MaxShutter = Constants.AvailableShutterSpeedItems[this.CamSensorSettings.ExposureSettings.MaxShutter];
        FixedShutter = Constants.AvailableShutterSpeedItems[this.CamSensorSettings.ExposureSettings.FixedShutter];

        DnMode = this.CamSensorSettings.DayNightSettings.Mode;
    }

    /// <summary>
    /// Runs in the reverse direction to UpdateSensorSettingsParams, copying the tab's properties
    /// into CamSensorSettings just before an apply.
    /// </summary>
    private void FetchSensorSettingsParams()
    {
        var currentViewModel = (MainWindowViewModel?)App.WindowManager.MainView?.DataContext;

        int? currentFps = currentViewModel?.StreamSettingsTabVm?.StreamSettings?.Data?[0]?.Fps;

        // UI rule: WDR cannot coexist with 60 FPS (treat as off if active stream FPS is 60).
        if (WdrEnabled && currentFps == 60)
        {
            // Applies the same 60 FPS rule at apply time, again using only the cached stream 1
            // FPS.
            WdrEnabled = false;

            if (CamSensorSettings?.ImageEnhancementSettings != null)
            {
                CamSensorSettings.ImageEnhancementSettings.WideDynamicSwitch = 0;
            }
        }

        if (CamSensorSettings?.ImageEnhancementSettings == null ||
            CamSensorSettings.DayNightSettings == null ||
            CamSensorSettings.WhiteBalanceSettings == null ||
            CamSensorSettings.ExposureSettings == null)
        {
            // Without all four sub-objects nothing is copied across, and the method returns before
            // touching any field below.
            log.Error("Sensor settings are unavailable; skipping apply.");
            return;
        }

        CamSensorSettings.ImageEnhancementSettings.WideDynamicSwitch = WdrEnabled ? 1 : 0;
        CamSensorSettings.ImageEnhancementSettings.LightSuppressionSwitch = HlcEnabled ? 1 : 0;
        CamSensorSettings.ImageEnhancementSettings.BacklightCompensationSwitch = BlcEnabled ? 1 : 0;

        if (this.IsHisiCamType)
        {
            CamSensorSettings.ImageEnhancementSettings.DefoggingSwitch = DefogEnabled ? 1 : 0;
            CamSensorSettings.ImageEnhancementSettings.ElectronicImageStabilization = AntishakeEnabled ? 1 : 0;

            CamSensorSettings.DayNightSettings.DayNightThreshold = DayNightThreshold;
            CamSensorSettings.DayNightSettings.NightDayThreshold = NightDayThreshold;
        }
        else
        {
            // Non-Hisi cameras get -1 for these four fields on every apply, whatever the tab
            // shows.
            CamSensorSettings.ImageEnhancementSettings.DefoggingSwitch = -1;
            CamSensorSettings.ImageEnhancementSettings.ElectronicImageStabilization = -1;
            
            CamSensorSettings.DayNightSettings.DayNightThreshold = -1;
            CamSensorSettings.DayNightSettings.NightDayThreshold = -1;
        }

        // If any of these modes is null, .Value throws InvalidOperationException.
        // PushSensorSettingsAsync catches it in its generic catch and shows it.
        CamSensorSettings.WhiteBalanceSettings.Mode = WbMode!.Value;

        CamSensorSettings.ExposureSettings.Mode = ExpMode!.Value;
        // A shutter string that is not in the constants list is written as index -1.
        CamSensorSettings.ExposureSettings.MaxShutter = GetShutterIndex(MaxShutter);
        CamSensorSettings.ExposureSettings.FixedShutter = GetShutterIndex(FixedShutter);
        
        CamSensorSettings.DayNightSettings.Mode = DnMode!.Value;
    }
}
