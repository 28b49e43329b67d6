/*
 * Holds the state behind a live-view window: which of three camera streams is chosen, the RTSP
 * connection settings for it, and the client's connection state shown as a brush and a localized
 * text. Opening the view builds settings for stream 1. Later changes to the stream index, or a
 * change of client state, rebuild the settings from the login data, the fetched RTSP port and a
 * codec read from the camera's stream settings. All three paths share GetPipelineType, which
 * throws NullReferenceException when the stream settings can't be read; each caller catches and
 * logs it. Rebuilds from property changes are skipped while the camera is not connected.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.LiveView;
using DrameTo.Views;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Utilities;
using DrameTo.Helpers;
using DrameTo.Localization;

namespace DrameTo.ViewModels
{
    public partial class LiveViewWindowViewModel : ViewModelBase
    {
        private Logger log = LogManager.GetCurrentClassLogger();
        private string liveViewName = string.Empty;

        /// <summary>
        /// zero-based index into StreamSelectionItems; every use adds one, so index 0 asks for
        /// StreamID 1.
        /// </summary>
        [ObservableProperty]
        private int selectedStreamIndex;

        /// <summary>
        /// replaced as a whole object on each rebuild rather than edited, so each rebuild raises
        /// one change notification for the new configuration.
        /// </summary>
        [ObservableProperty]
        private RTSPStreamConfiguration rtspStreamConfiguration = new RTSPStreamConfiguration();

        /// <summary>
        /// a change also refreshes ClientStateBrush and ClientStateText, and it triggers the codec
        /// re-check in OnPropertyChanged.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ClientStateBrush))]
        [NotifyPropertyChangedFor(nameof(ClientStateText))]
        private RTSPClientStates clientState;

        /// <summary>
        /// three entries, matching stream IDs 1 to 3 after the +1 offset.
        /// </summary>
        [ObservableProperty]
        private List<string> streamSelectionItems = new List<string>() { "Stream 1", "Stream 2", "Stream 3" };

        public LiveViewWindowViewModel()
        {
            InitializeLocalization();
        }

        public LiveViewWindowViewModel(string name)
        {
            LiveViewName = name;
            InitializeLocalization();
        }

        #region Functions
        /// <summary>
        /// plain backing field, so setting it later raises no change notification.
        /// </summary>
        public string LiveViewName
        {
            get { return liveViewName; }
            set { liveViewName = value; }
        }

        public IBrush ClientStateBrush => GetClientStateBrush(ClientState);

        public string ClientStateText => GetClientStateText(ClientState);

        /// <summary>
        /// Connected prefers the app's SuccessStatusForegroundBrush resource and falls back to
        /// Green when that resource is missing or isn't a brush; any state other than the three
        /// named ones yields White.
        /// </summary>
        public IBrush GetClientStateBrush(RTSPClientStates state)
        {
            if (state == RTSPClientStates.Disconnected)
            {
                return Brushes.Red;
            }
            else if (state == RTSPClientStates.Connecting)
            {
                return Brush.Parse("#FDEC50");
            }
            else if (state == RTSPClientStates.Connected)
            {
                if (Avalonia.Application.Current?.FindResource("SuccessStatusForegroundBrush") is IBrush successBrush)
                {
                    return successBrush;
                }

                return Brushes.Green;
            }
            else
            {
                return Brushes.White;
            }
        }
        #endregion Functions

        #region Event Handlers
        /// <summary>
        /// async void, so it runs fire-and-forget; it always configures stream 1, whatever
        /// SelectedStreamIndex holds.
        /// </summary>
        public async void OnLiveViewOpened()
        {
            try
            {
                // falls back to 554 when FetchPortSettings returns null.
                ushort rtspPort = (ushort)((await App.ModelServices.FetchPortSettings())?.Rtsp ?? 554);

                RtspStreamConfiguration = new RTSPStreamConfiguration()
                {
                    Port = rtspPort,
                    Ip = App.ModelServices.Login.Ip,
                    Uname = App.ModelServices.Login.Uname,
                    Pswd = App.ModelServices.Login.Pswd,
                    StreamID = 1,
                    PipelineType = await GetPipelineType(1)
                };
            }
            catch (NullReferenceException ex)
            {
                // only logged here, while the GException path and the handlers in
                // OnPropertyChanged also show a message box.
                log.Error(ex.Message);
                return;
            }
            catch (GLib.GException ex)
            {
                log.Error(ex.Message);
                await MessageBox.Show(App.WindowManager.MainView, ex.Message, string.Empty, MessageBox.MessageBoxButtons.Ok);
                return;
            }
        }

        [RelayCommand]
        public async Task OnSelfCleanTrigger()
        {
            MainWindow mainWindow = App.WindowManager.MainView;
            if (mainWindow?.DataContext is not MainWindowViewModel mainWindowViewModel)
            {
                return;
            }

            Window dialogOwner = (Window?)App.WindowManager.LiveView ?? mainWindow;
            await mainWindowViewModel.TriggerSettingsTabVm.TriggerSelfCleanFromLiveView(dialogOwner);
        }

        /// <summary>
        /// the base call comes first so bindings are notified before the awaits below; setting
        /// RtspStreamConfiguration in here re-enters this method, but that name matches neither
        /// branch, so it stops there.
        /// </summary>
        protected async override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // both rebuilds need login data from a live connection.
            if (!App.ModelServices.IsCameraConnected)
            {
                return;
            }

            if (e.PropertyName == nameof(SelectedStreamIndex))
            {
                try
                {
                    ushort rtspPort = (ushort)((await App.ModelServices.FetchPortSettings())?.Rtsp ?? 554);

                    // e.g. SelectedStreamIndex 2 gives StreamID 3, and the codec is read for that
                    // same stream.
                    RtspStreamConfiguration = new RTSPStreamConfiguration()
                    {
                        Port = rtspPort,
                        Ip = App.ModelServices.Login.Ip,
                        Uname = App.ModelServices.Login.Uname,
                        Pswd = App.ModelServices.Login.Pswd,
                        StreamID = SelectedStreamIndex + 1,
                        PipelineType = await GetPipelineType(SelectedStreamIndex + 1)
                    };
                }
                catch (NullReferenceException ex)
                {
                    log.Error(ex.Message);
                    await MessageBox.Show(App.WindowManager.MainView, ex.Message, string.Empty, MessageBox.MessageBoxButtons.Ok);
                    return;
                }
                catch (GLib.GException ex)
                {
                    log.Error(ex.Message);
                    await MessageBox.Show(App.WindowManager.MainView, ex.Message, string.Empty, MessageBox.MessageBoxButtons.Ok);
                    return;
                }
            }
            else if (e.PropertyName == nameof(ClientState))
            {
                try
                {
                    // the codec is re-read on every state change, but the configuration is
                    // replaced only when the codec differs and the client is Disconnected, so an
                    // active connection keeps its settings.
                    RTSPPipelineType currentPipelineType = await GetPipelineType(SelectedStreamIndex + 1);

                    if ((currentPipelineType != RtspStreamConfiguration.PipelineType) && (ClientState == RTSPClientStates.Disconnected))
                    {
                        // the port is fetched only when a rebuild is actually needed.
                        ushort rtspPort = (ushort)((await App.ModelServices.FetchPortSettings())?.Rtsp ?? 554);

                        RtspStreamConfiguration = new RTSPStreamConfiguration()
                        {
                            Port = rtspPort,
                            Ip = App.ModelServices.Login.Ip,
                            Uname = App.ModelServices.Login.Uname,
                            Pswd = App.ModelServices.Login.Pswd,
                            StreamID = SelectedStreamIndex + 1,
                            PipelineType = currentPipelineType
                        };
                    }
                }
                catch (NullReferenceException ex)
                {
                    log.Error(ex.Message);
                    await MessageBox.Show(App.WindowManager.MainView, ex.Message, string.Empty, MessageBox.MessageBoxButtons.Ok);
                    return;
                }
                catch (GLib.GException ex)
                {
                    log.Error(ex.Message);
                    await MessageBox.Show(App.WindowManager.MainView, ex.Message, string.Empty, MessageBox.MessageBoxButtons.Ok);
                    return;
                }
            }
        }

        // localized status text resolver used by the ClientStateText property
        private string GetClientStateText(RTSPClientStates state)
        {
            // any state other than Connecting and Connected reads as Disconnected.
            if (state == RTSPClientStates.Connecting)
            {
                return L("View.LiveViewWindow.Status.Connecting");
            }

            if (state == RTSPClientStates.Connected)
            {
                return L("View.LiveViewWindow.Status.Connected");
            }

            return L("View.LiveViewWindow.Status.Disconnected");
        }

        // subscribe so bindings refresh when the user switches language
        private void InitializeLocalization()
        {
            WeakEventHandlerManager.Subscribe<LocalizationManager, PropertyChangedEventArgs, LiveViewWindowViewModel>(LocalizationManager.Instance, nameof(LocalizationManager.PropertyChanged), OnLocalizationChanged);
        }

        private void OnLocalizationChanged(object? sender, PropertyChangedEventArgs e)
        {
            // a null or empty name means all properties changed; ClientStateText is the only
            // culture-dependent text here, so it is the only one re-raised.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(LocalizationManager.CurrentCulture))
            {
                OnPropertyChanged(nameof(ClientStateText));
            }
        }
        #endregion Event Handlers

        #region Helper Logic
        private async Task<RTSPPipelineType> GetPipelineType(int streamID)
        {
            BeldaVo.StreamSettings? ss = null;
            // communication failures are logged and swallowed so that ss stays null and the single
            // check below turns them into one exception type.
            try
            {
                ss = await App.ModelServices.FetchSelectedStreamSettings();
            }
            catch (BeldaVo.FailedToCommunicateException ex)
            {
                log.Error(ex.Message);
            }
            catch (GLib.GException ex)
            {
                log.Error(ex.Message);
            }

            if (ss == null || ss.Data == null)
            {
                log.Error("Unable to retrieve stream settings from camera");
                // thrown on purpose; every caller catches NullReferenceException.
                throw new NullReferenceException("Unable to retrieve stream settings from camera");
            }

            // streamID is one-based; e.g. streamID 3 with only two entries skips the lookup and
            // falls through to MJPEG.
            if (ss.Data.Length >= streamID)
            {
                int vEnc = ss.Data[streamID - 1].VEnc;

                if (HelperMethods.IsH264(vEnc))
                {
                    return RTSPPipelineType.H264;
                }
                else if (HelperMethods.IsH265(vEnc))
                {
                    return RTSPPipelineType.H265;
                }
                else if (HelperMethods.IsMjpeg(vEnc))
                {
                    return RTSPPipelineType.MJPEG;
                }
            }

            // also reached when VEnc matches none of the three codec checks.
            return RTSPPipelineType.MJPEG;  // MJPEG by default

        }
        #endregion Helper Logic
    }
}
