using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Helpers;
using DrameTo.Models;
using DrameTo.Resources;
using DrameTo.Validation;
using DrameTo.Views;
using BraneTia;
using NLog;
using BeldaVo;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static BraneTia.CVBSSettings;
using static BeldaVo.OSDSettings;
using static BeldaVo.TimeZoneCapabilities;

namespace DrameTo.ViewModels
{
    /// <summary>
    /// Device Settings tab viewmodel subset.
    /// </summary>
    public partial class DeviceSettingsTabViewModel : LocalizedObservableValidator
    {
        /// <summary>
        /// Inidicates custom OSD overlay index. It is also the placement index on the Avalonia XAML overlay collection.
        /// The first 2 overlays are reserved, however we placed the Date & Time overlay on the top-left, and the Live View
        /// Indicator (not the actual live view indicator) on the bottom-right for an adequate positioning approximation 
        /// when altering OSD settings. 
        /// </summary>
        public enum OverlayIndex
        {
            DateTimeOverlay = 0,
            CustomText1,
            LiveViewIndicator,
            CustomText2,
            CustomText3,
            CustomText4,
            CustomText5,
            CustomText6
        }

        public OSDSettings? OSDSettings { get; private set; } // OSDSettings binding
        /// <summary>
        /// The 1920x1080 frame is divided by this value for the preview, so 4 gives 480x270.
        /// </summary>
        private double osdAspectRatioDownScale = 4; // Scaling factor to downsize the live view preview to our OSD preview width and height.
        public double OsdAspectRatioDownScale
        {
            get => osdAspectRatioDownScale;
            private set => osdAspectRatioDownScale = value;
        }
        public OSDPreview? OSDPreview { get; private set; } // OSD Preview binding
        public bool IsOSDPreviewActive { get; private set; } // OSD Preview flag
        public CVBSSettings? CvbsSettings { get; private set; } // CVBS binding
        private bool lastDhcp; // Used for comparison before updating network settings
        private int lastControlPort; // Used for comparison before updating port settings
        private int lastHttpPort; // Used for comparison before updating port settings
        private int lastRtspPort; // Used for comparison before updating port settings
        private NLog.Logger log = LogManager.GetCurrentClassLogger(); // NLog instance
        [ObservableProperty]
        private CameraServices? modelServices; // CameraServices instance
        private DispatcherTimer timeUpdate = new DispatcherTimer(); // Time update timer to enable real-time clock
        [ObservableProperty]
        bool deviceSettingsButtonsEnabled = true; // UI flag for other Device Settings tab buttons
        [ObservableProperty]
        private NetworkSettings? networkSettings; // Network Settings binding
        [ObservableProperty]
        private PortSettings? portSettings; // Port Settings binding
        [ObservableProperty]
        ObservableCollection<TimeZoneCapabilitiesItem> timeZoneCapCollection = new ObservableCollection<TimeZoneCapabilitiesItem>(); // Time zone settings (list) binding
        [ObservableProperty]
        private TimeZoneCapabilities? timeZoneCap = new TimeZoneCapabilities(); // Time zone capabilities binding
        [ObservableProperty]
        private TimeZoneSettings? selectedTimeZoneSettings = new TimeZoneSettings(); // Time zone settings binding
        [ObservableProperty]
        private int tzIndex; // Last selected time zone index binding
        [ObservableProperty]
        private int startMonth;
        [ObservableProperty]
        private int startWeek;
        [ObservableProperty]
        private int startDayOfWeek;
        [ObservableProperty]
        private int startTimeOfDayMins;
        [ObservableProperty]
        private int endMonth;
        [ObservableProperty]
        private int endWeek;
        [ObservableProperty]
        private int endDayOfWeek;
        [ObservableProperty]
        private int endTimeOfDayMins;
        [ObservableProperty]
        private TimeZoneCapabilitiesItem? selectedTimeZone = new TimeZoneCapabilitiesItem(); // Selected time zone binding
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DevTimeStr))]
        private DeviceTimeSettings? currDevTime = new DeviceTimeSettings(); // Device Time current time binding
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PcTimeStr))] //Raises PcTime change if value is changed on dispatcher tick tick.
        private TimeSpan currPcTime; // PC Time current time binding
        [ObservableProperty]
        NtpServerSettings? ntpSettings = new NtpServerSettings(); // NTP Server settings binding
        [ObservableProperty]
        private string? ntpPortText = string.Empty;// NTP Port setting binding
        [ObservableProperty]
        private string? ntpIntervalText = string.Empty; // NTP timer setting binding
        [ObservableProperty]
        bool isDateTimeOverlayEnabled; 
        [ObservableProperty]
        private string? ntpAddrErrMsg = string.Empty;
        [ObservableProperty]
        private string? ntpPortErrMsg = string.Empty;
        [ObservableProperty]
        private string? ntpSyncIntErrMsg = string.Empty;
        [ObservableProperty]
        bool isOsdPreviewEnabled; // OSD Preview toggle button flag
        [ObservableProperty]
        private string? ipErrMsg = string.Empty;
        [ObservableProperty]
        private string? netMaskErrMsg = string.Empty;
        [ObservableProperty]
        private string? gwErrMsg = string.Empty;
        [ObservableProperty]
        private string? dns1ErrMsg = string.Empty;
        [ObservableProperty]
        private string? dns2ErrMsg = string.Empty;
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = nameof(Resources.Resources.ViewModel_DeviceSettingsTabViewModel_Validation_ControlPortRequired))]
        [ValidInteger(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = nameof(Resources.Resources.ViewModel_DeviceSettingsTabViewModel_Validation_ControlPortInvalid))]
        private string controlPort = string.Empty;
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = nameof(Resources.Resources.ViewModel_DeviceSettingsTabViewModel_Validation_HttpPortRequired))]
        [ValidInteger(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = nameof(Resources.Resources.ViewModel_DeviceSettingsTabViewModel_Validation_HttpPortInvalid))]
        private string httpPort = string.Empty;
        [ObservableProperty]
        [NotifyDataErrorInfo]
        [Required(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = nameof(Resources.Resources.ViewModel_DeviceSettingsTabViewModel_Validation_RtspPortRequired))]
        [ValidInteger(ErrorMessageResourceType = typeof(Resources.Resources), ErrorMessageResourceName = nameof(Resources.Resources.ViewModel_DeviceSettingsTabViewModel_Validation_RtspPortInvalid))]
        private string rtspPort = string.Empty;
        private string lastIp = string.Empty; // Used for comparison before updating network settings.
        [ObservableProperty]
        private bool setDevTimeToPcTimeButtonEnabled = true; // UI flag. 
        [ObservableProperty]
        private ContentControl osdPreviewContentControl = new ContentControl(); // Overlay container in OSD Preview.
        [ObservableProperty]
        private int? selectedFontSize = -1;
        [ObservableProperty]
        private int? selectedFontTransparency = -1;
        [ObservableProperty]
        private bool isDynamicFontColourSelected;
        [ObservableProperty]
        private ObservableCollection<OSDOverlay>? osdOverlays = new ObservableCollection<OSDOverlay>()
        {
            new OSDOverlay(),
            new OSDOverlay(),
            new OSDOverlay(),
            new OSDOverlay(),
            new OSDOverlay(),
            new OSDOverlay(),
            new OSDOverlay(),
            new OSDOverlay()
        };
        [ObservableProperty]
        private int? selectedVideoSystem = (int)VideoSystemEnum.PAL;
        [ObservableProperty]
        private int cvbsVideoFreq = 60;
        [ObservableProperty]
        private bool isHisiCamType = false; // Nodify that the camera is using the new CGI type with differenet OSD settings format.

        public DeviceSettingsTabViewModel()
        {
            ModelServices = App.ModelServices;
            NetworkSettings = new NetworkSettings();
            PortSettings = new PortSettings();
            TimeZoneCapCollection = new ObservableCollection<TimeZoneCapabilitiesItem>();

            ConfigureTimer();
        }

        #region Properties
        public ObservableCollection<int?> Months
        {
            get => new ObservableCollection<int?>()
            {
                1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12
            };
        }

        public ObservableCollection<int?> Weeks
        {
            get => new ObservableCollection<int?>()
            {
                1, 2, 3, 4, 5
            };
        }

        public ObservableCollection<int?> DaysOfWeek
        {
            get => new ObservableCollection<int?>()
            {
                (int)DayOfWeekEnum.Sunday, (int)DayOfWeekEnum.Monday, (int)DayOfWeekEnum.Tuesday, (int)DayOfWeekEnum.Wednesday, (int)DayOfWeekEnum.Thursday, (int)DayOfWeekEnum.Friday, (int)DayOfWeekEnum.Saturday
            };
        }

        public string PcTimeStr
        {
            // The date comes from now, while the time of day is the last value from the timer
            // tick, so the two can disagree just after midnight.
            get => $"{DateTime.Now.Date.ToString("d")} {CurrPcTime.Hours.ToString("00")}:{CurrPcTime.Minutes.ToString("00")}:{CurrPcTime.Seconds.ToString("00")}";
        }

        public string DevTimeStr
        {
            get => $"{CurrDevTime?.Year.ToString("00")}-{CurrDevTime?.Month.ToString("00")}-{CurrDevTime?.Day.ToString("00")} {CurrDevTime?.Hour.ToString("00")}:{CurrDevTime?.Minute.ToString("00")}:{CurrDevTime?.Second.ToString("00")}";
        }

        public string RefreshNetworkSettingsButtonTooltip => L("ViewModel.DeviceSettingsTabViewModel.Tooltip.RefreshNetworkSettings");
        public string ApplyNetworkSettingsButtonTooltip => L("ViewModel.DeviceSettingsTabViewModel.Tooltip.ApplyNetworkSettings");
        public string RefreshPortSettingsButtonTooltip => L("ViewModel.DeviceSettingsTabViewModel.Tooltip.RefreshPortSettings");
        public string ApplyPortSettingsButtonTooltip => L("ViewModel.DeviceSettingsTabViewModel.Tooltip.ApplyPortSettings");
        public string RefreshDateTimeSettingsButtonTooltip => L("ViewModel.DeviceSettingsTabViewModel.Tooltip.RefreshDateTimeSettings");
        public string ApplyDateTimeSettingsButtonTooltip => L("ViewModel.DeviceSettingsTabViewModel.Tooltip.ApplyDateTimeSettings");

        /// <summary>
        /// Indicates the aspect-ratio scaled preview width.
        /// </summary>
        public double OsdPreviewWidth => 1920 / OsdAspectRatioDownScale;
        /// <summary>
        /// Indicates the aspec-ratio scaled preview height.
        /// </summary>
        public double OsdPreviewHeight => 1080 / OsdAspectRatioDownScale;
        /// <summary>
        /// Font size options.
        /// </summary>
        public ObservableCollection<int?> FontSizeOptions => new ObservableCollection<int?>()
        {
            16, // RadioButton Small.
            32, // RadioButton Medium.
            64  // RadioButton Large.
        };
        /// <summary>
        /// Font transparency options.
        /// </summary>
        public ObservableCollection<int?> FontTransparencyOptions => new ObservableCollection<int?>()
        {
            0,  // RadioButton Not Transparent.
            16, // RadioButton Less Transparency.
            32, // RadioButton More Transparency.
            48  // RadioButton More Transparency.
        };
        /// <summary>
        /// Small font overlay margin setting.
        /// </summary>
        public Thickness SmallFontMargin { get => new Thickness(-1, -1, 0, 0); }
        /// <summary>
        /// Medium font overlay margin setting.
        /// </summary>
        public Thickness MediumFontMargin { get => new Thickness(-2, -2, 0, 0); }
        /// <summary>
        /// Large font overlay margin setting.
        /// </summary>
        public Thickness LargeFontMargin { get => new Thickness(-2, -4, 0, 0); }
        /// <summary>
        /// Font alignment options.
        /// </summary>
        public ObservableCollection<int?> FontAlignmentOptions => new ObservableCollection<int?>()
        {
            0, // RadioButton Left.
            1, // RadioButton Right.
        };
        /// <summary>
        /// Get video system options from CVBS tab.
        /// </summary>
        public ObservableCollection<int?> VideoSystemOptions => new ObservableCollection<int?>()
        {
            (int)VideoSystemEnum.PAL,
            (int)VideoSystemEnum.NTSC
        };
        #endregion
        #region Public Members
        /// <summary>
        /// Updates the overlay positioning. To be called only after the user has performed some adjustment on the ui.
        /// </summary>
        public void UpdateOsdOverlays()
        {
            // The preview size and margins depend on the downscale and on the overlay border size,
            // so they are recomputed after UI edits.
            for (int i = 0; i < OsdOverlays?.Count; i++)
            {
                OsdOverlays[i].PreviewFontSize = GetPreviewFontSize(i, OsdOverlays[i].FontSize);
                OsdOverlays[i].PreviewMargins = GetPreviewMargins(i, OsdOverlays[i].FontSize, OsdOverlays[i].FontAlignment);
            }
        }
        #endregion
        #region Event Handlers
        /// <summary>
        ///  Get CVBS settings from the connected camera via libDalsanixSDK and update the UI.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task RefreshCvbsSettingsButtonPressedAsync(Button btn)
        {
            try
            {
                SetMainWindowBusy(true);
                DeviceSettingsButtonsEnabled = false;

                bool success = await FetchCvbsSettingsAsync();

                if (success)
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.CvbsSettingsFetched");

            }
            catch { }
            finally
            {
                // Login is re-enabled here even while a background query keeps the tab buttons
                // disabled.
                var mainWindowVm = GetMainWindowViewModel();
                if (mainWindowVm != null)
                    mainWindowVm.LoginButtonEnabled = true;

                // Restore the button only if background worker is not still attempting to fetch all settings.
                if (!App.ModelServices!.DeviceSettingsQueryInProgress)
                {
                    DeviceSettingsButtonsEnabled = true;
                    SetMainWindowBusy(false);
                }
            }
        }
        /// <summary>
        /// Get CVBS settings from the connected camera via libDalsanixSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        public async Task<bool> FetchCvbsSettingsAsync(Button? btn = null)
        {
            bool success = false;

            try
            {
                CvbsSettings = await App.ModelServices!.FetchCVBSSettings();
                UpdateCvbsOnFetch();

                success = true;

            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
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
        /// Apply CVBS settings to the connected camera and restart camera.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task ApplyCvbsSettingsButtonPressedAsync(Button btn)
        {
            try
            {
                SetMainWindowBusy(true);
                DeviceSettingsButtonsEnabled = false;
                App.ModelServices!.ReloginCamera = true;

                // If nothing changed, the method returns before any restart prompt, and the
                // finally block still clears the relogin flag.
                if (CvbsSettings!.VideoSystem == SelectedVideoSystem && CvbsSettings.Frequency == CvbsVideoFreq)
                {
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.CvbsNoChange");
                    return;
                }

                string msg = L("ViewModel.DeviceSettingsTabViewModel.Message.RestartRequiredConfirm");

                if (await MessageBox.Show(App.WindowManager.MainView!, msg, L("ViewModel.DeviceSettingsTabViewModel.Title.NetworkSettingsChanged"), MessageBox.MessageBoxButtons.YesNo) == MessageBox.MessageBoxResult.Yes)
                {
                    bool success = await ApplyCvbsSettingsAsync();

                    if (success)
                    {
                        UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.CvbsSettingsApplied");
                        log.Info("CVBS video settings applied to camera.");

                        // After a successful cvbs update, close the live view window if one is open.
                        App.WindowManager.CloseLiveView();
                        // The preview is stopped through the main window's tab viewmodel, which
                        // may not be this instance.
                        GetMainWindowViewModel()?.DeviceSettingsTabVm.StopOSDPreview();
                        // Disable the live view button as a new login attempt is needed to re-establish connection with the restarting camera.
                        var mainWindowVm = GetMainWindowViewModel();
                        if (mainWindowVm != null)
                            mainWindowVm.LiveViewButtonEnabled = false;

                        // The camera is restarted after applying because the CVBS change only
                        // takes effect after a reboot.
                        if (await App.ModelServices!.RestartCamera())
                        {
                            // Disconnect from the restarting camera.
                            if (App.ModelServices.IsCameraConnected)
                            {
                                await App.ModelServices.DisconnectCam();
                                App.ModelServices.IsCameraConnected = await ((MainWindowViewModel)App.WindowManager.MainView!.DataContext!).IsCameraConnected();
                            }

                            // Silently check for accessibility via port ping and HTTP request.
                            App.ModelServices.SetActionStatus("ViewModel.DeviceSettingsTabViewModel.Status.CvbsSettingsAppliedRestarting");
                            await App.ModelServices.ReconnectCamera();
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(btn), L("Common.MessageBoxTitle.GeneralError"));
            }
            finally
            {
                App.ModelServices!.ReloginCamera = false;
                DeviceSettingsButtonsEnabled = true;
                SetMainWindowBusy(false);
            }

        }
        /// <summary>
        /// Push CVBS settings to the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ApplyCvbsSettingsAsync()
        {
            bool success = false;

            try
            {
                // Update the sources from the UI.
                CvbsSettings!.Frequency = CvbsVideoFreq;
                // A null selection keeps the camera's current video system.
                CvbsSettings.VideoSystem = SelectedVideoSystem ?? CvbsSettings.VideoSystem;

                success = await App.ModelServices!.ApplyCVBSSettings(CvbsSettings);

                if (success)
                    log.Info("CVBS settings applied to camera.");
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.GeneralError"));
            }

            return success;
        }
        /// <summary>
        /// Create a new instance of the OSD preview window.
        /// </summary>
        public void StartOSDPreview()
        {
            if (!IsOSDPreviewActive)
            {
                IsOSDPreviewActive = true;

                if (OSDPreview == null)
                {
                    OSDPreview = new OSDPreview()
                    {
                        DataContext = new LiveViewWindowViewModel(L("ViewModel.DeviceSettingsTabViewModel.WindowTitle.OsdPreview"))
                    };

                    // The preview control is created once and reused until StopOSDPreview clears
                    // it.
                    OsdPreviewContentControl = OSDPreview;
                }
            }
        }
        /// <summary>
        /// Stop OSD Preview.
        /// </summary>
        public void StopOSDPreview()
        {
            if (OSDPreview != null)
            {
                IsOsdPreviewEnabled = false;
                IsOSDPreviewActive = false;
                // Clearing the DataContext lets the preview viewmodel clean up before the view is
                // dropped.
                OSDPreview.DataContext = null; // Performs cleanup on Dispose().
                OSDPreview = null;
                // The stopped preview leaves the OSD tab; StartOSDPreview puts a new one there.
                OsdPreviewContentControl = new ContentControl();
            }
        }
        /// <summary>
        /// Get current OSD settings from the camera via libDalsanixSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        public async Task<bool> FetchOsdSettingsAsync(Button? btn = null)
        {
            bool success = false;

            log.Info("Fetching OSD settings from camera...");

            try
            {
                OSDSettings = await App.ModelServices!.FetchOSDSettings();
                UpdateOSDOnFetch();

                success = true;
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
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
        /// Update the OSD settings on the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task ApplyOSDButtonPressedAsync(Button? btn = null)
        {
            bool settingsApplied = false;

            try
            {
                SetMainWindowBusy(true);
                DeviceSettingsButtonsEnabled = false;

                settingsApplied = await ApplyOsdSettingsAsync();

                if (settingsApplied)
                {
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.OsdSettingsApplied");
                    log.Info("OSD settings applied.");
                }

                // Refresh video param ui.
                await FetchOsdSettingsAsync();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
            }
            finally
            {
                if (!settingsApplied)
                {
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.OsdSettingsApplyFailed");
                    log.Error("Failed to apply OSD settings.");
                }

                var mainWindowVm = GetMainWindowViewModel();
                if (mainWindowVm != null)
                    mainWindowVm.LoginButtonEnabled = true;

                // Restore the button only if background worker is not still attempting to fetch all settings.
                if (!App.ModelServices!.DeviceSettingsQueryInProgress)
                {
                    DeviceSettingsButtonsEnabled = true;
                    SetMainWindowBusy(false);
                }
            }
        }
        /// <summary>
        /// Update the OSD settings from the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        public async Task<bool> ApplyOsdSettingsAsync(Button? btn = null)
        {
            bool success = false;

            if (OSDSettings == null)
                return success;

            try
            {
                UpdateOSDParamsBeforeApply();

                success = await App.ModelServices!.ApplyOSDSettings(OSDSettings);
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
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
        /// Refresh current OSD settings from the camera via libDalsanixSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task RefreshOSDButtonPressedAsync(Button? btn = null)
        {
            try
            {
                SetMainWindowBusy(true);
                DeviceSettingsButtonsEnabled = false;

                bool success = await FetchOsdSettingsAsync(btn);

                if (success)
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.OsdSettingsFetched");

            }
            catch { }
            finally
            {
                var mainWindowVm = GetMainWindowViewModel();
                if (mainWindowVm != null)
                    mainWindowVm.LoginButtonEnabled = true;

                // Restore the button only if background worker is not still attempting to fetch all settings.
                if (!App.ModelServices!.DeviceSettingsQueryInProgress)
                {
                    DeviceSettingsButtonsEnabled = true;
                    SetMainWindowBusy(false);
                }
            }
        }
        /// <summary>
        /// Open advanced OSD settings page.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public void AdvancedOSDSettingsButtonPressed(Button? btn = null)
        {
            // The CGI type is decided from the camera type ID each time the advanced window opens.
            IsHisiCamType = App.ModelServices!.CameraType.Id == Constants.DalsanixTypeId.Hisilicon;

            App.WindowManager.OpenAdvancedOsdWindow();

        }
        /// <summary>
        /// Close advanced OSD settings page.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task CloseAdvancedSettingsButtonPressed(Button? btn = null)
        {
            App.WindowManager.CloseAdvancedOsdWindow();
        }
        /// <summary>
        /// Get current port settings from the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> FetchPortSettingsAync()
        {
            log.Info("Fetching port settings from camera...");

            bool success = false;

            try
            {
                PortSettings = await App.ModelServices!.FetchPortSettings();

                // The UI text is filled first, then the baseline, so a fresh fetch shows no
                // pending port change.
                UpdatePortSettingsVariables(isFetching: true);

                SavePortSettings();

                success = true;
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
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
        /// Get current NTP settings from the camera via libIxmeZoSDK.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> FetchNtpSettingsAsync()
        {
            log.Info("Fetching NTP settings from camera....");

            bool success = false;

            try
            {
                // The SDK call blocks, so it runs on the thread pool.
                var res = await Task.Run(() => App.ModelServices!.Model.GetNtpServerSettings());
                NtpSettings = res;
                NtpPortText = NtpSettings.Port.ToString();
                NtpIntervalText = NtpSettings.Time.ToString();

                success = true;
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.GeneralError"));
            }


            return success;
        }
        /// <summary>
        /// Update NTP setting on the camera via libIxmeZoSDK.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ApplyNtpSettingsAsync()
        {
            bool success = false;

            try
            {
                if (IsNtpInputValidated())
                {
                    // A return code of 0 from the SDK means success.
                    success = await Task.Run(() => 0 == App.ModelServices!.Model.ApplyNtpServerSettings(NtpSettings!));

                    if (success)
                        log.Info("NTP settings applied to camera.");
                }

            }
            catch (BeldaVo.UserInputException ex)
            {
                log.Error("Invalid NTP settings entered.");
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.UserInputError"));
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.GeneralError"));
            }

            return success;
        }
        /// <summary>
        /// Get device time zone capabilities from the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> FetchTimeZoneCapabilitiesAsync()
        {
            bool success = false;

            try
            {
                // The argument 1 is passed to the SDK as is.
                var res = await Task.Run(() => App.ModelServices!.Model.GetTimeZoneCapabilities(1));
                TimeZoneCap = res;
                TimeZoneCapCollection = new ObservableCollection<TimeZoneCapabilitiesItem>(TimeZoneCap.TimeZoneAbility);

                success = true;
            }
            catch (BeldaVo.FailedToCommunicateException ex)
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
        /// Get device time, time zone and NTP settings from the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task RefreshDateAndTimeButtonPressedAsync(Button? btn = null)
        {
            try
            {
                SetMainWindowBusy(true);
                DeviceSettingsButtonsEnabled = false;

                bool success = await FetchTimeZoneSettingsAsync(btn);

                if (success)
                    success = await FetchNtpSettingsAsync();

                if (success)
                {
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.DateTimeSettingsFetched");
                }

            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.GeneralError"));
            }
            finally
            {
                // Restore the button only if background worker is not still attempting to fetch all settings.
                if (!App.ModelServices!.DeviceSettingsQueryInProgress)
                    DeviceSettingsButtonsEnabled = true;

                SetMainWindowBusy(false);
            }
        }
        /// <summary>
        /// Fetch time zone from the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        public async Task<bool> FetchTimeZoneSettingsAsync(Button? btn = null)
        {
            log.Info("Fetching time-zone settings from camera...");

            bool success = false;

            try
            {
                SelectedTimeZoneSettings = await App.ModelServices!.FetchTimeZoneSettings();

                UpdateTimeZoneOnFetch();

                UpdateTimeZoneOnFetch();

                success = true;

            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error("Communication Error: " + ex.Message);
            }
            catch (BeldaVo.DalsanixException ex)
            {
                log.Error("Camera Error: " + ex.Message);
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
            }

            return success;
        }
        /// <summary>
        /// Synchronize device to PC time via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task SetCameraTimeToPcTimeButtonPressedAsync(Button btn)
        {
            bool success = false;
            Window? parent = ResolveParentWindow(btn);

            SetDevTimeToPcTimeButtonEnabled = false;

            try
            {
                // One second is added, presumably to cover the delay before the camera applies the
                // time; AddSeconds carries it into the minute, hour and date.
                var date = DateTime.Now.AddSeconds(1);
                DeviceTimeSettings time = new DeviceTimeSettings(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
                success = await App.ModelServices!.SetDeviceTime(time);

                if (success)
                {
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.DeviceTimeSetToPc");
                    log.Info("Device time set to current PC time.");

                    // On success the button stays disabled for 3 s to stop repeated syncs. On
                    // failure the finally block re-enables it at once.
                    DispatcherTimer.RunOnce(() => SetDevTimeToPcTimeButtonEnabled = true, TimeSpan.FromSeconds(3));
                }
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error("Error: " + ex.Message);
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                log.Error("Error: " + ex.Message);
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.GenericError"));
            }
            finally
            {
                if (!success)
                    SetDevTimeToPcTimeButtonEnabled = true;
            }
        }
        /// <summary>
        /// Send Time Zone and NTP settings to the connecetd camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task ApplyDateTimeButtonPressedAsync(Button btn)
        {
            try
            {
                SetMainWindowBusy(true);
                DeviceSettingsButtonsEnabled = false;

                bool timeZoneSettingsPushed = await ApplyTimeZoneSettingsAsync(btn);
                // NTP is applied even if the time zone apply failed. The status is shown only when
                // both succeed.
                bool ntpSettingsPushed = await ApplyNtpSettingsAsync();

                if (timeZoneSettingsPushed && ntpSettingsPushed)
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.DateTimeSettingsApplied");
            }
            catch { }
            finally
            {
                DeviceSettingsButtonsEnabled = true;
                SetMainWindowBusy(false);
            }
        }
        /// <summary>
        /// Send Time Zone settings to the connecetd camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        public async Task<bool> ApplyTimeZoneSettingsAsync(Button? btn = null)
        {
            Window? parent = ResolveParentWindow(btn);
            bool success = false;

            try
            {
                UpdateTimeZoneOnPush();

                success = await App.ModelServices!.ApplyTimeZoneSettings(SelectedTimeZoneSettings);

                if (success)
                    log.Info("Time-Zone settings applied to camera.");

            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.GenericError"));
            }

            return success;
        }
        /// <summary>
        /// Push network settings to the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task ApplyNetworkSettingsButtonPressedAsync(Button btn)
        {
            // This marks a settings query in progress so the refresh handlers do not re-enable the
            // buttons while the apply runs.
            App.ModelServices!.DeviceSettingsQueryInProgress = true;
            bool updateSettingsSuccess = false;
            Window? parent = ResolveParentWindow(btn);
            // The timeout is raised to 70 s because applying network settings can stall while the
            // camera reconfigures. It is not reset in this method.
            App.ModelServices!.TIMEOUTERRORMS = Constants.Timeout.Milliseconds.Timeout70S;

            SetMainWindowBusy(true);
            DeviceSettingsButtonsEnabled = false;

            bool needsRestart = false;

            try
            {
                if (IsNetworkSettingsInputValidated())
                {
                    // Only a DHCP or IP change against the last fetched values requires a restart.
                    // A netmask, gateway or DNS change is applied without one.
                    needsRestart = lastDhcp != NetworkSettings!.Data[0].Dhcp || lastIp != NetworkSettings!.Data[0].Ip;

                    if (needsRestart)
                    {
                        // The relogin flag is set before the confirmation, and the finally block
                        // always clears it, even when the user answers No.
                        App.ModelServices!.ReloginCamera = true;

                        // Restart necessary for new network settings to take effect.
                        string msg = L("ViewModel.DeviceSettingsTabViewModel.Message.RestartRequiredConfirm");
                        if (await MessageBox.Show(parent, msg, L("ViewModel.DeviceSettingsTabViewModel.Title.NetworkSettingsChanged"), MessageBox.MessageBoxButtons.YesNo) == MessageBox.MessageBoxResult.Yes)
                        {
                            log.Debug("Attempting to update network settings....");
                            updateSettingsSuccess = await App.ModelServices!.ApplyNetworkSettings(NetworkSettings);

                            if (updateSettingsSuccess)
                            {
                                UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.NetworkSettingsApplied");
                                log.Info("Network settings applied to camera.");

                                // After a successful network update, close the live view window if one is open.
                                App.WindowManager.CloseLiveView();
                                GetMainWindowViewModel()?.DeviceSettingsTabVm.StopOSDPreview();
                                // Disable the live view button as a new login attempt is needed to re-establish connection with the restarting camera.
                                var mainWindowVm = GetMainWindowViewModel();
                                if (mainWindowVm != null)
                                    mainWindowVm.LiveViewButtonEnabled = false;

                                // Restart camera (causes the http and presto ports to close)
                                if (await App.ModelServices!.RestartCamera())
                                {
                                    // Disconnect from the restarting camera.
                                    if (App.ModelServices.IsCameraConnected)
                                    {
                                        await App.ModelServices.DisconnectCam();
                                        App.ModelServices.IsCameraConnected = await ((MainWindowViewModel)App.WindowManager.MainView!.DataContext!).IsCameraConnected();
                                    }

                                    // Silently check for accessibility via port ping and HTTP request.
                                    App.ModelServices.SetActionStatus("ViewModel.DeviceSettingsTabViewModel.Status.NetworkSettingsAppliedRestarting");
                                    // The reconnect is given the new network settings so it
                                    // targets the new address after the restart.
                                    await App.ModelServices.ReconnectCamera(NetworkSettings);
                                }
                            }
                        }
                    }
                    else
                    {
                        // No restart needed, just apply.
                        updateSettingsSuccess = await App.ModelServices!.ApplyNetworkSettings(NetworkSettings);

                        if (updateSettingsSuccess)
                        {
                            UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.NetworkSettingsApplied");
                            log.Info("Network settings applied to camera (no restart required).");
                        }
                    }
                }

            }
            catch (BeldaVo.UserInputException ex)
            {
                log.Error("Invalid network settings entered.");
                await ShowErrorAsync(ex, parent, L("ViewModel.DeviceSettingsTabViewModel.Title.ApplyNetworkSettingsError"));
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error("Error: " + ex.Message);
                await ShowErrorAsync(ex, parent, L("ViewModel.DeviceSettingsTabViewModel.Title.ApplyNetworkSettingsError"));
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                await ShowErrorAsync(ex, parent, L("ViewModel.DeviceSettingsTabViewModel.Title.ApplyNetworkSettingsError"));
            }
            finally
            {
                App.ModelServices.DeviceSettingsQueryInProgress = false;

                App.ModelServices.ReloginCamera = false;

                // Revert to default if no Network change was made.
                SetMainWindowBusy(false);
                var window = GetMainWindowViewModel();
                if (window != null)
                {
                    // Buttons and login are re-enabled only when nothing restarted. After a
                    // successful restart-type change they stay disabled until the reconnect logic
                    // restores them.
                    if (!updateSettingsSuccess || !needsRestart)
                    {
                        DeviceSettingsButtonsEnabled = true;
                        window.LoginButtonEnabled = true;
                    }
                    else
                    {
                        window.LoginButtonEnabled = false;
                    }
                }
                //else keep everything disabled since camera is still restarting for the new IP prefs.
            }
        }
        /// <summary>
        /// Get network settings from the connected camera and update the UI.
        /// </summary>
        [RelayCommand]
        public async Task RefreshNetworkSettingsButtonPressedAsync(Button? btn = null)
        {
            try
            {
                SetMainWindowBusy(true);
                DeviceSettingsButtonsEnabled = false;

                if (await FetchNetworkSettingsAync(btn))
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.NetworkSettingsFetched");
            }
            finally
            {
                // Restore the buttons only if the background worker is not still fetching all settings.
                if (!App.ModelServices!.DeviceSettingsQueryInProgress)
                {
                    DeviceSettingsButtonsEnabled = true;
                    SetMainWindowBusy(false);
                }
            }
        }
        /// <summary>
        /// Get network settings from the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        public async Task<bool> FetchNetworkSettingsAync(Button? btn = null)
        {
            log.Info("Fetching network settings from camera...");

            bool success = false;

            // Old network error messages are cleared so errors from before the refresh do not
            // linger.
            ClearErrorMessages();

            try
            {
                NetworkSettings = await App.ModelServices!.FetchNetworkSettings();

                // The baseline is saved after every fetch, so apply compares against the camera's
                // current values.
                SaveNetworkSettings();

                success = true;

            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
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
        /// Push port settings to the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task ApplyPortSettingsButtonPressedAsync(Button btn)
        {
            bool success = false;

            SetMainWindowBusy(true);
            DeviceSettingsButtonsEnabled = false;
            App.ModelServices!.DeviceSettingsQueryInProgress = true;
            Window? parent = ResolveParentWindow(btn);
            App.ModelServices!.TIMEOUTERRORMS = Constants.Timeout.Milliseconds.Timeout70S;

            // Determine port change types.
            int.TryParse(ControlPort, out var newControlPort);
            int.TryParse(HttpPort, out var newHttpPort);
            int.TryParse(RtspPort, out var newRtspPort);

            bool changed = lastControlPort != newControlPort || lastHttpPort != newHttpPort || lastRtspPort != newRtspPort;
            // A control or HTTP port change needs a restart confirmation. An RTSP-only change is
            // applied directly, and no change at all skips applying.
            bool needsRestart = lastControlPort != newControlPort || lastHttpPort != newHttpPort;

            // Show dialog only for control/http changes (these require camera restart)
            if (needsRestart)
            {
                string msg = L("ViewModel.DeviceSettingsTabViewModel.Message.PortRestartConfirm");
                success = (await MessageBox.Show(parent, msg, L("ViewModel.DeviceSettingsTabViewModel.Title.RestartOnPortSettingsChange"), MessageBox.MessageBoxButtons.YesNo) == MessageBox.MessageBoxResult.Yes);
            }
            else
            {
                // No restart needed, auto-apply
                success = changed;
            }

            try
            {
                // Here success holds the user's Yes answer, or for an RTSP-only edit whether
                // anything changed. It is reassigned to the apply result below.
                if (success) // Fail if no RTSP port change was made.
                {
                    if (IsPortSettingsInputValidated())
                    {
                        App.ModelServices!.ReloginCamera = true;
                        // Close live view window and stop preview.
                        App.WindowManager.CloseLiveView();
                        var mainWindowVm = GetMainWindowViewModel();
                        if (mainWindowVm != null)
                            mainWindowVm.LiveViewButtonEnabled = false;
                        GetMainWindowViewModel()?.DeviceSettingsTabVm.StopOSDPreview();
                        // The new ports are copied into PortSettings, and into the login's control
                        // port, before applying, so the reconnect uses the new ports.
                        UpdatePortSettingsVariables(isFetching: false);

                        success = await App.ModelServices.ApplyPortSettings(PortSettings);

                        if (success)
                            await App.ModelServices.ReconnectCamera(null, PortSettings, 5000);
                    }
                }
                else
                {
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.PortSettingsNotApplied");
                }
            }
            catch (BeldaVo.UserInputException ex)
            {
                success = false;
                log.Error("Port settings user input error detected.");
                await ShowErrorAsync(ex, parent, L("ViewModel.DeviceSettingsTabViewModel.Title.ApplyPortSettingsError"));
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                success = false;
                await ShowErrorAsync(ex, parent, L("ViewModel.DeviceSettingsTabViewModel.Title.ApplyPortSettingsError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                success = false;
                log.Error(ex.Message);
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                success = false;
                log.Error("Error: " + ex.Message);
                await ShowErrorAsync(ex, parent, L("ViewModel.DeviceSettingsTabViewModel.Title.ApplyPortSettingsError"));
            }
            finally
            {
                // RestartingCamera is only cleared on the restart path, and it is never set in
                // this method.
                if (needsRestart)
                    App.ModelServices.RestartingCamera = false;

                // Revert to default.
                DeviceSettingsButtonsEnabled = true;
                SetMainWindowBusy(false);

                var mainWindowVm = GetMainWindowViewModel();
                if (mainWindowVm != null)
                {
                    // After an applied restart-type port change, login stays disabled while the
                    // camera comes back up.
                    if (needsRestart && success)
                        mainWindowVm.LoginButtonEnabled = false;
                    else
                        mainWindowVm.LoginButtonEnabled = true;
                }

                App.ModelServices.DeviceSettingsQueryInProgress = false;
                App.ModelServices.ReloginCamera = false;
            }
        }
        /// <summary>
        /// Get port settings from the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        [RelayCommand]
        public async Task RefreshPortSettingsButtonPressedAsync(Button btn)
        {
            try
            {
                SetMainWindowBusy(true);
                DeviceSettingsButtonsEnabled = false;

                bool success = await RefreshPortSettingsAsync(btn);

                if (success)
                    UpdateActionStatusText("ViewModel.DeviceSettingsTabViewModel.Status.PortSettingsFetched");

            }
            catch { }
            finally
            {
                var mainWindowVm = GetMainWindowViewModel();
                if (mainWindowVm != null)
                    mainWindowVm.LoginButtonEnabled = true;

                // Restore the button only if background worker is not still attempting to fetch all settings.
                if (!App.ModelServices!.DeviceSettingsQueryInProgress)
                {
                    DeviceSettingsButtonsEnabled = true;
                    SetMainWindowBusy(false);
                }
            }
        }
        /// <summary>
        /// Get port settings from the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="btn"></param>
        /// <returns></returns>
        public async Task<bool> RefreshPortSettingsAsync(Button btn)
        {
            bool success = false;
            Window? parent = ResolveParentWindow(btn);

            try
            {
                success = await FetchPortSettingsAync();
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
               await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                log.Error("Error: " + ex.Message);
                await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                await ShowErrorAsync(ex, parent, L("ViewModel.DeviceSettingsTabViewModel.Title.SettingsFetchError"));

            }

            return success;
        }
        /// <summary>
        /// Apply time zone and NTP settings to the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="tzSettings"></param>
        /// <param name="ntpSettings"></param>
        /// <returns></returns>
        public async Task<bool> ImportTimeZoneNtpSettings(TimeZoneSettings tzSettings, NtpServerSettings ntpSettings)
        {
            if (tzSettings is null || ntpSettings is null)
                return false;

            bool resTimezone = false;
            bool resNtp = false;

            try
            {
                log.Info("Importing Time-Zone settings from camera...");

                // Both applies run in order. If the time zone apply throws, the NTP apply is
                // skipped, and the UI is still refreshed below.
                resTimezone = await App.ModelServices!.ApplyTimeZoneSettings(tzSettings);
                resNtp = await App.ModelServices!.ApplyNtpSettings(ntpSettings);

            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.ConnectionError"));

            }
            catch (BeldaVo.DalsanixException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.CameraError"));

            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.GeneralError"));

            }

            // Update UI.
            await FetchTimeZoneSettingsAsync();
            await FetchNtpSettingsAsync();

            return resTimezone && resNtp;
        }
        /// <summary>
        /// Apply port settings to the connected camera via libIxmeZoSDK.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public async Task<bool> ImportPortSettings(PortSettings settings)
        {
            if (settings is null)
                return false;

            log.Debug("Importing port settings from camera...");
            // The method starts at true, so an unchanged port set counts as a successful import.
            bool success = true;

            bool changed = false;

            // Despite its name, this flag is true when any of the three ports differs from the
            // values currently shown.
            bool rtspChanged = settings.Control.ToString() != ControlPort || settings.Http.ToString() != HttpPort || settings.Rtsp.ToString() != RtspPort;
            // A control or HTTP port change needs a restart. RTSP alone does not.
            bool needsRestart = settings.Control.ToString() != ControlPort || settings.Http.ToString() != HttpPort;

            if (needsRestart)
            {
                changed = true;
            }
            else
            {
                // No restart needed, auto-apply
                changed = rtspChanged;
            }

            if (changed) // Fail if no RTSP port change was made.
            {
                // Close live view window and stop preview.
                App.WindowManager.CloseLiveView();
                GetMainWindowViewModel()?.DeviceSettingsTabVm.StopOSDPreview();

                try
                {
                    success = await App.ModelServices!.ApplyPortSettings(settings);

                    if (success)
                    {
                        log.Debug("Port settings imported. Reconnecting to camera...");
                        await App.ModelServices.ReconnectCamera(null, settings);
                        // This fixed 8 s wait gives the camera time to settle on the new ports
                        // before the next import step.
                        await Task.Delay(8000);
                    }
                }
                catch (BeldaVo.FailedToCommunicateException ex)
                {
                    log.Error(ex.Message);
                    await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.ConnectionError"));
                }
                catch (BeldaVo.DalsanixException ex)
                {
                    log.Error(ex.Message);
                    await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.CameraError"));
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.GeneralError"));
                }
            }

            return success;
        }
        /// <summary>
        /// Apply network settings to the connected camera, restart it via libIxmeZoSDK.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public async Task<bool> ImportNetworkSettings(NetworkSettings settings)
        {
            if (settings is null)
                return false;

            log.Debug("Importing network settings...");
            bool success = true;

            bool settingsChanged;

            Window? parent = (Window?)App.WindowManager.SettingsManagementWindow ?? App.WindowManager.MainView;

            // All six network fields are compared against the current settings, and only entry 0
            // of Data is used. NetworkSettings must already have been fetched, or the comparison
            // throws.
            bool changed = settings.Data[0].Dhcp != NetworkSettings!.Data[0].Dhcp || settings.Data[0].Ip != NetworkSettings.Data[0].Ip ||
                settings.Data[0].Netmask != NetworkSettings.Data[0].Netmask || settings.Data[0].Gw != NetworkSettings.Data[0].Gw ||
                settings.Data[0].Dns1 != NetworkSettings.Data[0].Dns1 || settings.Data[0].Dns2 != NetworkSettings.Data[0].Dns2;
            // A DHCP or IP change needs a restart and a reconnect. Other field changes just apply
            // and refetch.
            bool needsRestart = settings.Data[0].Dhcp != NetworkSettings.Data[0].Dhcp || settings.Data[0].Ip != NetworkSettings.Data[0].Ip;

            if (needsRestart)
            {
                settingsChanged = true;
            }
            else
            {
                settingsChanged = changed;
            }

            if (settingsChanged)
            {
                try
                {
                    success = await App.ModelServices!.ApplyNetworkSettings(settings);

                    if (success)
                    {
                        if (needsRestart)
                        {
                            log.Debug("Network settings imported. Restarting camera...");
                            if (await App.ModelServices!.RestartCamera())
                            {
                                var ws = App.WindowManager.SettingsManagementWindow?.DataContext as SettingsManagementWindowViewModel;
                                if (ws != null)
                                    ws.ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.RestartingCamera");

                                // Disconnect from the restarting camera.
                                if (App.ModelServices.IsCameraConnected)
                                {
                                    //stop any liveviews
                                    App.WindowManager.CloseLiveView();
                                    GetMainWindowViewModel()?.DeviceSettingsTabVm.StopOSDPreview();

                                    await App.ModelServices.DisconnectCam();
                                    App.ModelServices.IsCameraConnected = await ((MainWindowViewModel)App.WindowManager.MainView!.DataContext!).IsCameraConnected();
                                }

                                // Reconnect using new network settings (and port settings in case Control and Http ports changed).
                                log.Debug($"Silently reconnecting on port {PortSettings!.Control}...");
                                // The reconnect uses the imported network settings and the current
                                // port settings, in case the control or HTTP ports were changed.
                                if (!await App.ModelServices.ReconnectCamera(settings, PortSettings))
                                {
                                    // Timed out.
                                    string msg = L("Common.Message.AutoLoginTimeout");
                                    await MessageBox.Show(parent, msg, L("Common.MessageBoxTitle.LoginTimeout"), MessageBox.MessageBoxButtons.Ok);
                                }
                            }
                        }
                        else
                        {
                            await FetchNetworkSettingsAync();
                            log.Debug("Network settings imported.");
                        }
                    }
                }
                catch (BeldaVo.FailedToCommunicateException ex)
                {
                    // During an import, connection failures are expected while the camera
                    // restarts. They are swallowed, and success stays true.
                    if (!App.ModelServices!.ImportInProgress)
                    {
                        log.Error(ex.Message);
                        await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
                        success = false;
                    }
                }
                catch (BeldaVo.DalsanixException ex)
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
            }

            return success;
        }
        /// <summary>
        /// Apply CVBS settings to the connected device, restart it via libIxmeZoSDK.
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public async Task<bool> ImportCvbsSystemSettings(CVBSSettings settings)
        {
            if (settings is null)
                return false;

            log.Debug("Importing CVBS system settings...");
            bool success = true;

            Window? parent = (Window?)App.WindowManager.SettingsManagementWindow ?? App.WindowManager.MainView;

            // If the video system and frequency both match the current CVBS settings, no restart
            // is done. CvbsSettings must have been fetched, or this line throws.
            if (settings.VideoSystem == CvbsSettings!.VideoSystem && settings.Frequency == CvbsSettings.Frequency)
            {
                log.Debug("No CVBS system settings change detected. Skipping import.");
                return true;
            }

            try
            {
                success = await App.ModelServices!.ApplyCVBSSettings(settings);

                if (success)
                {
                    log.Debug("CVBS system settings imported. Restarting camera...");
                    if (await App.ModelServices!.RestartCamera())
                    {
                        var ws = App.WindowManager.SettingsManagementWindow?.DataContext as SettingsManagementWindowViewModel;
                        if (ws != null)
                            ws.ImportSettingsStatus = L("ViewModel.SettingsManagementWindowViewModel.Status.RestartingCamera");

                        // Disconnect from the restarting camera.
                        if (App.ModelServices.IsCameraConnected)
                        {
                            //stop any liveviews
                            App.WindowManager.CloseLiveView();
                            GetMainWindowViewModel()?.DeviceSettingsTabVm.StopOSDPreview();

                            await App.ModelServices.DisconnectCam();
                            App.ModelServices.IsCameraConnected = await ((MainWindowViewModel)App.WindowManager.MainView!.DataContext!).IsCameraConnected();
                        }

                        // Reconnect using new network settings (and port settings in case Control and Http ports changed).
                        log.Debug($"Silently reconnecting on port {PortSettings!.Control}...");
                        if (!await App.ModelServices.ReconnectCamera())
                        {
                            // Timed out.
                            string msg = L("Common.Message.AutoLoginTimeout");
                            await MessageBox.Show(parent, msg, L("Common.MessageBoxTitle.LoginTimeout"), MessageBox.MessageBoxButtons.Ok);
                        }
                    }
                }
                else
                {
                    log.Error("CVBS system settings import failed.");
                }

            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                // The same rule as for network import applies here: connection drops during an
                // import are treated as part of the restart.
                if (!App.ModelServices!.ImportInProgress)
                {
                    log.Error(ex.Message);
                    await ShowErrorAsync(ex, parent, L("Common.MessageBoxTitle.ConnectionError"));
                    success = false;
                }
            }
            catch (BeldaVo.DalsanixException ex)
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
        public async Task<bool> ImportOsdSettings(OSDSettings settings)
        {
            if (settings is null)
                return false;

            // This camera type accepts at most four canvases, so extra canvases from imported
            // settings are trimmed from the end.
            if (App.ModelServices!.CameraType.Id == Constants.DalsanixTypeId.NDAA)
            {
                while (settings.OsdUserParam.CanvasProperList.Count > 4)
                {
                    settings.OsdUserParam.CanvasProperList.RemoveAt(settings.OsdUserParam.CanvasProperList.Count - 1);
                }
            }

            bool res = false;

            try
            {
                res = await App.ModelServices!.ApplyOSDSettings(settings);
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.ConnectionError"));
            }
            catch (BeldaVo.DalsanixException ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.CameraError"));
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                await ShowErrorAsync(ex, ResolveParentWindow(null), L("Common.MessageBoxTitle.GeneralError"));
            }

            // The settings are refetched so the UI shows what the camera actually holds, whether
            // or not the apply succeeded.
            await FetchOsdSettingsAsync();

            return res;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Logs the OSD preview toggle state.
        /// </summary>
        partial void OnIsOsdPreviewEnabledChanged(bool value)
        {
            log.Info(value ? "OSD preview enabled." : "OSD preview disabled.");
        }
        /// <summary>
        /// Recalculates the preview font size and margins of a newly assigned overlay collection.
        /// </summary>
        partial void OnOsdOverlaysChanged(ObservableCollection<OSDOverlay>? value)
        {
            // The null-forgiving access assumes the collection is never set to null.
            for (int i = 0; i < value!.Count; i++)
            {
                value[i].PreviewFontSize = GetPreviewFontSize(i, value[i].FontSize);
                value[i].PreviewMargins = GetPreviewMargins(i, value[i].FontSize, value[i].FontAlignment);
            }
        }
        /// <summary>
        /// Updates the CVBS frequency to match the selected video system.
        /// </summary>
        partial void OnSelectedVideoSystemChanged(int? value)
        {
            // Video system value 0 gets 60 Hz, and any other value gets 50 Hz. A later fetch
            // overwrites the frequency with the camera's value.
            CvbsVideoFreq = value == 0 ? 60 : 50;
        }
        /// <summary>
        /// Updates the UI with new values fetched from the connected device on refresh button request.
        /// </summary>
        private void UpdateCvbsOnFetch()
        {
            // The video system is set first, because its change handler resets the frequency.
            // Assigning the fetched frequency afterward keeps the camera's value.
            SelectedVideoSystem = (int)CvbsSettings!.VideoSystem;
            CvbsVideoFreq = CvbsSettings.Frequency;
        }
        /// <summary>
        /// Returns the OSD overlay preview font size including the aspect ratio downscale factor.
        /// </summary>
        /// <param name="overlayIndex">0 to 7. Time and date, and live view indicator overlays have index 0 and 2 respectively.</param>
        /// <param name="fontSize">16, 32, 64</param>
        /// <returns></returns>
        private double GetPreviewFontSize(int overlayIndex, int fontSize)
        {
            double fs = 0;

            if (overlayIndex == (int)OverlayIndex.LiveViewIndicator)
            {
                // The live view indicator ignores the font size and always gets one fixed preview
                // size; with the default downscale of 4 that is 48.75 / 4 = 12.1875.
                return (48.75) / OsdAspectRatioDownScale;
            }

            if (fontSize == 16)
                fs = 6;
            else if (fontSize == 32)
                fs = 7.75;
            else
                fs = 10.5;


            // The 16, 32 and 64 camera sizes map to base sizes 6, 7.75 and 10.5, which are
            // multiplied by 5 and divided by the downscale. For example, 32 gives 7.75 * 5 / 4 =
            // 9.6875 at the default scale of 4. Any size other than 16 or 32 is treated as large.
            return fs * 5 / OsdAspectRatioDownScale;
        }
        /// <summary>
        /// Get overlay preview margins using image aspect ratio downscale factor.
        /// Default margins of zero for data and time and live view indicator overlays.
        /// </summary>
        /// <param name="overlayIndex">0 to 7. Time and date, and live view indicator overlays have index 0 and 2 respectively.</param>
        /// <param name="fontSize">16 = small, 32 = medium, 64 = large.</param>
        /// <returns></returns>
        private Thickness GetPreviewMargins(int overlayIndex, int fontSize, int fontAlignment)
        {
            // The alignment parameter is overwritten here, so every branch below always takes the
            // left-aligned path and the right-aligned branches never run.
            fontAlignment = (int)FontAlignment.Left; // Since in the OverlayPreview we are using stretch mode for these two we don't need right alignment.

            //timestamp and live view preview y margins are adjusted within the OSDPreview xaml.cs using text alignment enum.
            if (overlayIndex == (int)OverlayIndex.DateTimeOverlay || overlayIndex == (int)OverlayIndex.LiveViewIndicator)
                return new Thickness(0, 0, 0, 0);

            // The custom overlay border size is read from the live view tab control. When the main
            // view or tab is missing, an empty Size is used, so the width offset becomes zero.
            var deviceTab = App.WindowManager.MainView?.DeviceTabControl;
            var overlayContentSize = deviceTab?.GetCustomOverlayBorderSize(OsdOverlays![overlayIndex].Id) ?? new Size();

            // Size-specific negative offsets pull the preview text up and left. Small is (-1,-1),
            // medium is (-2,-2) and large is (-2,-4). Any font size other than 16 or 32 falls into
            // the large branch.
            if (fontSize == (int)FontSize.Small) // 16
            {
                //x offset is different for right or left alignment, we need to factor in the overlay text area size.
                if (fontAlignment != (int)FontAlignment.Left)
                {
                    return new Thickness(-1 - overlayContentSize.Width, -1, 0, 0);
                }

                return SmallFontMargin;
            }
            else if (fontSize == (int)FontSize.Medium) // 32
            {
                Thickness thickness;

                //x offset is different for right or left alignment, we need to factor in the overlay text area size.
                if (fontAlignment == (int)FontAlignment.Left)
                {
                    thickness = MediumFontMargin;
                }
                else
                {
                    thickness = new Thickness(-2 - overlayContentSize.Width, -2, 0, 0);
                }

                return thickness;
            }
            else //64
            {
                if (fontAlignment != (int)FontAlignment.Left)
                {
                    return new Thickness(-2 - overlayContentSize.Width, -4, 0, 0);
                }

                return LargeFontMargin;
            }
        }
        /// <summary>
        /// Updates the OSDSettings instance with overlay info and positioning from the UI.
        /// </summary>
        private void UpdateOSDParamsBeforeApply()
        {
            var deviceTab = App.WindowManager.MainView?.DeviceTabControl;

            // Canvas index i must line up with OsdOverlays index i and OverlayIndex. The camera
            // list must not be longer than the 8 preview overlays.
            for (int i = 0; i < OSDSettings!.OsdUserParam.CanvasProperList.Count; i++)
            {
                // Handle the DateTime attributes
                if (i == (int)OverlayIndex.DateTimeOverlay)
                {
                    if (OsdOverlays![i].Enabled)
                    {
                        // Create OsdInfoList entries if they don't exist
                        if (OSDSettings.OsdUserParam.CanvasProperList[i].OsdInfoList.Count == 0)
                        {
                            // The info type depends on the slot: time for slot 0, custom for slot
                            // 2, and none for text slots. The first argument is the 1-based canvas
                            // number.
                            OSDSettings.OsdUserParam.CanvasProperList[i].OsdInfoList.Add(new OsdInfoList((int)(i + 1), (int)OSDInfoType.Time, true, 0, "time"));
                        }

                        // Set enable status, text, font size and alignment from the UI
                        OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].EnableFlag = OsdOverlays![i].Enabled;
                        OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].Info = OsdOverlays![i].Text;

                        OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight = OsdOverlays![i].FontSize;
                        OSDSettings!.OsdUserParam.CanvasProperList[i].FontWidth = OsdOverlays![i].FontSize;
                        OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode = (int)OsdOverlays![i].FontAlignment;


                        // Update position of DateTime overlay.
                        if (deviceTab != null)
                        {
                            var pos = deviceTab.GetDateTimeOverlayRawPosition();
                            OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopX = pos?.Item1 ?? 0;
                            OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopY = pos?.Item2 ?? 0;
                        }
                    }
                    else
                    {
                        // Clear the OsdInfoList if the overlay is disabled
                        if (OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.Count > 0)
                        {
                            // A disabled overlay is sent with an empty info list, and its font and
                            // position are left untouched.
                            OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.RemoveAt(0);
                        }
                    }
                }
                else if (i == (int)OverlayIndex.LiveViewIndicator) // Handle Live View Indicator index 2.
                {
                    if (OsdOverlays![i].Enabled)
                    {
                        // Create OsdInfoList entries if they don't exist
                        if (OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.Count == 0)
                        {

                            OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.Add(new OsdInfoList((int)(i + 1), (int)OSDInfoType.Custom, true, 0, string.Empty));
                        }

                        // Set enable status, text, font size and alignment from the UI
                        OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].EnableFlag = OsdOverlays![i].Enabled;
                        OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].Info = OsdOverlays![i].Text;

                        OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight = OsdOverlays![i].FontSize;
                        OSDSettings!.OsdUserParam.CanvasProperList[i].FontWidth = OsdOverlays![i].FontSize;

                        // Manually set to force left alignment for live view indicator.
                        OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode = (int)OsdOverlays![i].FontAlignment;
                        // A right alignment is forced to left for the indicator before sending.
                        if (OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode == (int)FontAlignment.Right)
                            OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode = (int)FontAlignment.Left;

                        // Update position of Live View Indicator overlay.
                        if (deviceTab != null)
                        {
                            var pos = deviceTab.GetLiveViewIndicatorRawPosition();
                            OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopX = pos?.Item1 ?? 0;
                            OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopY = pos?.Item2 ?? 0;
                        }

                    }
                    else
                    {
                        // Clear the OsdInfoList if the overlay is disabled
                        if (OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.Count > 0)
                        {
                            OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.RemoveAt(0);
                        }
                    }
                }
                else // Handles other overlays different to the first two.
                {
                    if (OsdOverlays![i].Enabled)
                    {
                        // Create OsdInfoList entries if they don't exist
                        if (OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.Count == 0)
                        {
                            OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.Add(new OsdInfoList((int)(i + 1), (int)OSDInfoType.None, true, 0, string.Empty));
                        }

                        // Set enable status, text, font size and alignment from the UI
                        OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].EnableFlag = OsdOverlays![i].Enabled;
                        OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].Info = OsdOverlays![i].Text;

                        OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight = OsdOverlays![i].FontSize;
                        OSDSettings!.OsdUserParam.CanvasProperList[i].FontWidth = OsdOverlays![i].FontSize;
                        OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode = (int)OsdOverlays![i].FontAlignment;

                        // Update position of overlay.
                        if (deviceTab != null)
                        {
                            var pos = deviceTab.GetCustomOverlayRawPosition(OsdOverlays![i].Id);
                            OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopX = pos?.Item1 ?? 0;
                            OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopY = pos?.Item2 ?? 0;
                        }
                    }
                    else
                    {
                        // Clear the OsdInfoList if the overlay is disabled
                        if (OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.Count > 0)
                        {
                            OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.RemoveAt(0);
                        }
                    }
                }
            }

            // Global overlay parameters - font transparency and dynamic colour selection.
            OSDSettings!.OsdUserParam.OsdGlobalParam.OsdFontTransparency = SelectedFontTransparency ?? OSDSettings!.OsdUserParam.OsdGlobalParam.OsdFontTransparency;
            OSDSettings!.OsdUserParam.OsdGlobalParam.InverseFlag = IsDynamicFontColourSelected;
        }
        /// <summary>
        /// Updates the UI with new values fetched from the connected device on refresh button request.
        /// </summary>
        private void UpdateOSDOnFetch()
        {
            int customOverlayIdx = 0;
            var deviceTab = App.WindowManager.MainView?.DeviceTabControl;

            for (int i = 0; i < OSDSettings!.OsdUserParam.CanvasProperList.Count; i++)
            {
                // Handle DateTime overlay.
                if (i == (int)OverlayIndex.DateTimeOverlay)
                {
                    if (OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.Count > 0)
                    {
                        // Ids -2 and -1 mark the date/time and indicator overlays. Custom overlays
                        // use a 0-based counter that skips those two slots.
                        OsdOverlays![i] = new OSDOverlay(-2, ((OverlayIndex)i).ToString(),
                            OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].EnableFlag,
                            DevTimeStr,
                            OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight,
                            OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode,
                            GetPreviewFontSize(i, OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight),
                            GetPreviewMargins(i, OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight, OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode)
                            );

                        // Update the position of DateTime overlay on the OSD preview.
                        double x = OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopX;
                        double y = OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopY;

                        deviceTab?.MoveDateTimeOverlay(x, y);
                    }
                    else
                    {
                        OsdOverlays![i] = new OSDOverlay(-2, ((OverlayIndex)i).ToString(),
                            false,
                            DevTimeStr,
                            (int)FontSize.Medium, (int)FontAlignment.Left, //default values
                            GetPreviewFontSize(i, (int)FontSize.Medium), //default to medium
                            GetPreviewMargins(i, (int)FontSize.Medium, (int)FontAlignment.Left)
                            );
                    }
                }
                else if (i == (int)OverlayIndex.LiveViewIndicator) // Handle Live View Indicator index 2.
                {
                    if (OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.Count > 0)
                    {
                        OsdOverlays![i] = new OSDOverlay(-1, ((OverlayIndex)i).ToString(),
                            OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].EnableFlag,
                            OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].Info,
                            OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight,
                            OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode,
                            GetPreviewFontSize(i, OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight),
                            GetPreviewMargins(i, OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight, OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode)
                            );

                        // Update the position of Live View Indicator overlay on the OSD preview.
                        double x = OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopX;
                        double y = OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopY;

                        deviceTab?.MoveLiveViewIndicator(x, y);
                    }
                    else
                    {
                        OsdOverlays![i] = new OSDOverlay(-1, ((OverlayIndex)i).ToString(),
                            false,
                            string.Empty,
                            (int)FontSize.Medium, (int)FontAlignment.Left, //default values
                            GetPreviewFontSize(i, (int)FontSize.Medium), //default to medium
                            GetPreviewMargins(i, (int)FontSize.Medium, (int)FontAlignment.Left)
                            );
                    }
                }

                else // Handles other overlays different to the first two.
                {
                    if (OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList.Count > 0)
                    {
                        OsdOverlays![i] = new OSDOverlay(customOverlayIdx, ((OverlayIndex)i).ToString(),
                            OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].EnableFlag,
                            OSDSettings!.OsdUserParam.CanvasProperList[i].OsdInfoList[0].Info,
                            OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight,
                            OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode,
                            GetPreviewFontSize(i, OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight),
                            GetPreviewMargins(i, OSDSettings!.OsdUserParam.CanvasProperList[i].FontHeight, OSDSettings!.OsdUserParam.CanvasProperList[i].AlignMode)
                            );

                        // Update the position of the overlay on the OSD preview.
                        double x = OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopX;
                        double y = OSDSettings.OsdUserParam.CanvasProperList[i].AreaParam.TopY;

                        deviceTab?.MoveCustomOverlay(customOverlayIdx, x, y);
                    }
                    else
                    {
                        OsdOverlays![i] = new OSDOverlay(customOverlayIdx, ((OverlayIndex)i).ToString(),
                            false,
                            string.Empty,
                            (int)FontSize.Medium, (int)FontAlignment.Left, //default values
                            GetPreviewFontSize(i, (int)FontSize.Medium), //default to medium
                            GetPreviewMargins(i, (int)FontSize.Medium, (int)FontAlignment.Left)
                            );
                    }

                    // The counter advances for every custom slot, enabled or not, so the ids stay
                    // tied to slot position.
                    customOverlayIdx++;
                }
            }

            // Global parameters.
            SelectedFontTransparency = (int)OSDSettings!.OsdUserParam.OsdGlobalParam.OsdFontTransparency;
            IsDynamicFontColourSelected = OSDSettings!.OsdUserParam.OsdGlobalParam.InverseFlag;

            // Force a refresh on OsdOverlays property in case the SelectedItem properties are not visually updated.
            OnPropertyChanged(nameof(OsdOverlays));
        }
        /// <summary>
        /// Launches timer responsible for device and pc time periodic refresh on the UI.
        /// </summary>
        private void ConfigureTimer()
        {
            // This replaces the timer made by the field initializer. It ticks once per second for
            // the clock displays.
            timeUpdate = new DispatcherTimer();
            timeUpdate.Interval = TimeSpan.FromSeconds(1);
            timeUpdate.Tick += TimeUpdate_Tick;
            timeUpdate.Start();
        }
        /// <summary>
        /// This is async void so it can await from the timer event. All exceptions are caught here
        /// so none escape to the dispatcher.
        /// </summary>
        private async void TimeUpdate_Tick(object? sender, EventArgs e)
        {
            try
            {
                // The tick runs every second, and any failure sets CurrDevTime to null. The device
                // time string then shows empty fields for each part.
                CurrDevTime = await App.ModelServices!.GetDeviceTime();
            }
            catch (AccessViolationException)
            {
                CurrDevTime = null;
            }
            catch (BeldaVo.DalsanixException)
            {
                CurrDevTime = null;
            }
            catch (Exception)
            {
                CurrDevTime = null;
            }

            // Update the binded date and time value for current PC time.
            CurrPcTime = DateTime.Now.TimeOfDay;

        }
        /// <summary>
        /// Updates the Port settings viewmodel variables depending on whether the call was initiated by a fetch or a settings change.
        /// </summary>
        /// <param name="isFetching">True if a fetch call occured, false if a user port setting update call occured.</param>
        private void UpdatePortSettingsVariables(bool isFetching)
        {
            if (isFetching)
            {
                ControlPort = PortSettings!.Control.ToString();
                HttpPort = PortSettings!.Http.ToString();
                RtspPort = PortSettings!.Rtsp.ToString();
            }
            else
            {
                if (int.TryParse(ControlPort, out var newControlPort))
                {
                    PortSettings!.Control = newControlPort;
                    // The login's control port is updated too, so the next login uses the new
                    // port.
                    App.ModelServices!.Login.Cport = ControlPort;
                }

                if (int.TryParse(HttpPort, out var newHttpPort))
                {
                    PortSettings!.Http = newHttpPort;
                }

                if (int.TryParse(RtspPort, out var newRtspPort))
                {
                    PortSettings!.Rtsp = newRtspPort;
                }
            }
        }
        /// <summary>
        /// Check IP address, Port and other rules for NTP prior to sending them to the device.
        /// </summary>
        /// <returns>True if all validations passed.</returns>
        private bool IsNtpInputValidated()
        {
            // Nothing to validate when NTP is disabled.
            if (!NtpSettings!.Enable)
                return true;


            string msg = L("ViewModel.DeviceSettingsTabViewModel.Validation.InvalidNtpSettings");

            bool ok = true;

            if (NtpSettings is null)
            {
                return false;
            }

            Regex ipv4Regex = new Regex(@"^(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");


            // Only a dotted IPv4 address with octets from 0 to 255 is accepted, so NTP host names
            // fail validation.
            if (!ipv4Regex.IsMatch(NtpSettings.Ip))
            {
                NtpAddrErrMsg = L("ViewModel.DeviceSettingsTabViewModel.Validation.InvalidIpAddress");
                ok = false;
            }
            else
            {
                NtpAddrErrMsg = string.Empty;
            }

            if (!Int32.TryParse(NtpPortText, out var port))
            {
                NtpPortErrMsg = L("ViewModel.DeviceSettingsTabViewModel.Validation.InvalidPort");
                ok = false;
            }
            else
            {
                // Parsed values are written back into NtpSettings only when they are valid.
                // Invalid text leaves the previous value in place.
                NtpSettings.Port = port;
                NtpPortErrMsg = string.Empty;
            }

            if (!Int32.TryParse(NtpIntervalText, out var interval))
            {
                NtpSyncIntErrMsg = L("ViewModel.DeviceSettingsTabViewModel.Validation.InvalidInterval");
                ok = false;
            }
            else
            {
                NtpSettings.Time = interval;
                NtpSyncIntErrMsg = string.Empty;
            }

            if (!ok)
            {
                // Validation failures throw rather than return false. The caller catches
                // UserInputException to show a message, with the field errors already set.
                throw new UserInputException(msg);
            }

            return true;
        }
        /// <summary>
        /// Update time zone settings from capabilities.
        /// </summary>
        private void UpdateTimeZoneOnFetch()
        {
            // Found two things: "00:00" can appear multiple times and timeZoneID is something that needs to be set on the <timezone> tag, 
            // which we do in localsettings, but not on the capabilities query snippet. We just need to be able to map a proper displayed text
            // to the tag #tz.

            var timeZoneItems = TimeZoneCapCollection;

            if (timeZoneItems.Count == 0)
                return;

            // First() throws InvalidOperationException when the camera's TimeZone matches no
            // capability ID. Callers catch it as a general error, and the fetch then reports
            // failure.
            int index = timeZoneItems
                .Select((item, i) => new { Item = item, Index = i })
                .First(x => x.Item.TimeZoneID == SelectedTimeZoneSettings!.TimeZone)
                .Index;

            SelectedTimeZone = timeZoneItems[index];

        }
        private void UpdateTimeZoneOnPush()
        {
            if (TimeZoneCapCollection.Count == 0)
                return;

            // SelectedTimeZone is dereferenced without a check. It must be set whenever the
            // capability list is non-empty.
            SelectedTimeZoneSettings!.TimeZone = SelectedTimeZone!.TimeZoneID;

        }
        /// <summary>
        /// Save current network settings in case hey need to be rolled back on camera restart.
        /// </summary>
        private void SaveNetworkSettings()
        {
            // Only DHCP and IP are kept, because only those two decide whether applying needs a
            // restart.
            lastDhcp = NetworkSettings!.Data[0].Dhcp;
            lastIp = NetworkSettings.Data[0].Ip;
        }
        /// <summary>
        /// Check IP address and subnetting rules for the network settings prior to sending them to the device.
        /// </summary>
        /// <returns>True if all validations passed.</returns>
        private bool IsNetworkSettingsInputValidated()
        {
            string msg = L("ViewModel.DeviceSettingsTabViewModel.Validation.InvalidNetworkSettings");

            bool ok = true;

            if (NetworkSettings is null || NetworkSettings.Data is null)
            {
                return false;
            }

            // IPv4 Regex.
            Regex ipv4Regex = new Regex(@"^(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            // Subnet Regex.
            var subnetRegex = "(255|254|252|248|240|224|192|128|0+)";
            var octetRegex = @"(255\.)";
            Regex netMaskRegex = new Regex("^((" + octetRegex + "{3}" + subnetRegex + ")|(" + octetRegex +
                "{2}" + subnetRegex + "\\.0+)|(" + octetRegex + subnetRegex + "(\\.0+){2})|(" + subnetRegex + "(\\.0+){3}))$");

            if (!ipv4Regex.IsMatch(NetworkSettings.Data[0].Ip))
            {
                IpErrMsg = L("ViewModel.DeviceSettingsTabViewModel.Validation.InvalidIp");
                ok = false;
            }
            else
            {
                IpErrMsg = String.Empty;
            }

            if (!netMaskRegex.IsMatch(NetworkSettings.Data[0].Netmask))
            {
                NetMaskErrMsg = L("ViewModel.DeviceSettingsTabViewModel.Validation.InvalidNetmask");
                ok = false;
            }
            else
            {
                NetMaskErrMsg = string.Empty;
            }

            if (!ipv4Regex.IsMatch(NetworkSettings.Data[0].Gw))
            {
                GwErrMsg = L("ViewModel.DeviceSettingsTabViewModel.Validation.InvalidGateway");
                ok = false;
            }
            else
            {
                GwErrMsg = string.Empty;
            }

            if (!ipv4Regex.IsMatch(NetworkSettings.Data[0].Dns1))
            {
                Dns1ErrMsg = L("ViewModel.DeviceSettingsTabViewModel.Validation.InvalidDns");
                ok = false;
            }
            else
            {
                Dns1ErrMsg = string.Empty;
            }

            if (!ipv4Regex.IsMatch(NetworkSettings.Data[0].Dns2))
            {
                Dns2ErrMsg = L("ViewModel.DeviceSettingsTabViewModel.Validation.InvalidDns");
                ok = false;
            }
            else
            {
                Dns2ErrMsg = string.Empty;
            }

            if (!ok)
            {
                // All five fields are checked before throwing, so every invalid field shows its
                // own error at once.
                throw new UserInputException(msg);
            }

            return true;
        }
        /// <summary>
        /// Save current port settings in case hey need to be rolled back on camera restart.
        /// </summary>
        private void SavePortSettings()
        {
            // These are the baseline for change detection in port apply. They are only refreshed
            // by a port fetch.
            lastControlPort = PortSettings!.Control;
            lastHttpPort = PortSettings.Http;
            lastRtspPort = PortSettings.Rtsp;
        }
        /// <summary>
        /// Check Port validation prior to sending them to the device.
        /// </summary>
        /// <returns>True if all validations passed.</returns>
        private bool IsPortSettingsInputValidated()
        {
            // This always passes. Port text is checked only by the attribute validators and by
            // TryParse.
            return true;
        }
        /// <summary>
        /// Clears previous network error messages from UI.
        /// </summary>
        private void ClearErrorMessages()
        {
            IpErrMsg = string.Empty;
            NetMaskErrMsg = string.Empty;
            GwErrMsg = string.Empty;
            Dns1ErrMsg = string.Empty;
            Dns2ErrMsg = string.Empty;
        }
        #endregion
    }
}
