/*
 * Backs the stream settings tab for three camera streams, kept as Data[0], Data[1] and Data[2] of
 * one StreamSettings object. Capabilities fetched from the camera give the allowed fps, I-frame
 * and bitrate ranges for each stream, codec and resolution. The codec and resolution change
 * handlers look these up to refill the option lists and bounds, and the bitrate text boxes are
 * checked against those bounds as they change. Fetching loads the camera's settings into the
 * selected items; applying validates the bitrate entries, copies the UI choices back into the
 * model and sends it while LiveView and the OSD preview are paused. A Stream 1 fps guard watches
 * Data[0]: while WDR is on it reverts a change to 60 fps, and a freshly loaded 60 fps snapshot
 * turns WDR off instead.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrameTo.Helpers;
using DrameTo.Localization;
using DrameTo.Models;
using DrameTo.Views;
using NLog;
using BeldaVo;
using static BeldaVo.VideoCapabilities;
using static BraneTia.CVBSSettings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace DrameTo.ViewModels
{
    public partial class StreamSettingsTabViewModel : ViewModelBase
    {
        /// <summary>
        /// Logs fetch and apply failures; most camera errors in this class are logged rather than
        /// rethrown.
        /// </summary>
        private Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set from App.ModelServices in the constructor, but the camera calls below go through
        /// App.ModelServices directly.
        /// </summary>
        [ObservableProperty]
        private CameraServices modelServices;

        /// <summary>
        /// Cleared while a refresh or apply is running and set again in their finally blocks, so
        /// the tab's buttons cannot start a second request meanwhile.
        /// </summary>
        [ObservableProperty]
        private bool streamSettingsButtonsEnabled = true;

        /// <summary>
        /// Replaced by FetchStreamCapabilities. The codec handlers index it by codec position ([0]
        /// in the H265 branch, [1] in the H264 branch, [2] in the MJPEG branch) and then index
        /// BaseCap by resolution position.
        /// </summary>
        [ObservableProperty]
        private List<VideoCapabilitiesElementData> stream1Capab = new List<VideoCapabilitiesElementData>();

        /// <summary>
        /// Same layout as Stream1Capab, but its BaseCap entries follow the five Stream 2
        /// resolutions in the order D1, VGA, nHD, CIF, QVGA.
        /// </summary>
        [ObservableProperty]
        private List<VideoCapabilitiesElementData> stream2Capab = new List<VideoCapabilitiesElementData>();

        /// <summary>
        /// Same layout as Stream1Capab, but its BaseCap entries follow the three Stream 3
        /// resolutions in the order VGA, CIF, QVGA.
        /// </summary>
        [ObservableProperty]
        private List<VideoCapabilitiesElementData> stream3Capab = new List<VideoCapabilitiesElementData>();

        /// <summary>
        /// The model that is fetched from and sent to the camera. Data[0..2] hold streams 1 to 3.
        /// Assigning a new instance runs OnStreamSettingsChanged, which moves the Stream 1 fps
        /// guard onto the new Data[0].
        /// </summary>
        [ObservableProperty]
        private StreamSettings streamSettings = new StreamSettings();

        /// <summary>
        /// Codec choices for Stream 1. The same three values are offered for all streams.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<int> enc1Items = new ObservableCollection<int>();

        /// <summary>
        /// Encoder level choices; each codec handler replaces this list with the levels that codec
        /// allows.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<int?> encLevel1Items = new ObservableCollection<int?>();

        /// <summary>
        /// Resolution strings for Stream 1, compared against the Constants.RES values when mapping
        /// to width and height.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> res1Items = new ObservableCollection<string>();

        /// <summary>
        /// Fps choices, rebuilt by the codec handler from the capability's fps range and the CVBS
        /// rated frame rate.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<int> fps1Items = new ObservableCollection<int>();

        /// <summary>
        /// I-frame interval choices, rebuilt by the codec handler; MJPEG gets only IFrame0.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<int> iframe1Items = new ObservableCollection<int>();

        /// <summary>
        /// Bitrate type choices. IsBitType1VBR treats the value 2 as VBR.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<int?> bitType1Items = new ObservableCollection<int?>();

        /// <summary>
        /// Changing it runs UpdateStreamSettingsOnVEnc1Change through OnEnc1SelectedItemChanged,
        /// which refills the Stream 1 lists and bounds.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Bps1RangeInfo))]
        private int enc1SelectedItem;

        /// <summary>
        /// A non-null value is written straight into Data[0].VEncLevel by
        /// OnEncLevel1SelectedItemChanged.
        /// </summary>
        [ObservableProperty]
        private int? encLevel1SelectedItem;

        /// <summary>
        /// Changing it runs UpdateStreamSettingsOnRes1Change, which loads the bitrate bounds for
        /// the new resolution.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Bps1RangeInfo))]
        private string res1SelectedItem = string.Empty;

        /// <summary>
        /// Feeds IsBitType1VBR. UpdateStreamSettingVariables copies it into Data[0].BitType before
        /// an apply.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsBitType1VBR))]
        private int bitType1SelectedItem;

        /// <summary>
        /// Lower bitrate bound. Each change re-checks Bps1 and rewrites Bps1RangeInfo.
        /// </summary>
        [ObservableProperty]
        private int minBps1;

        /// <summary>
        /// Upper bitrate bound, inclusive. Each change re-checks Bps1 and rewrites Bps1RangeInfo.
        /// </summary>
        [ObservableProperty]
        private int maxBps1;

        /// <summary>
        /// Bitrate as typed by the user. It stays a string so that empty or non-numeric input can
        /// be reported instead of rejected by the binding.
        /// </summary>
        [ObservableProperty]
        private string bps1 = string.Empty;

        /// <summary>
        /// False while Bps1 is empty, non-numeric or outside MinBps1..MaxBps1.
        /// </summary>
        [ObservableProperty]
        private bool isBps1InRange = true;

        /// <summary>
        /// Localized reason when Bps1 fails validation; an empty string means the entry is valid.
        /// </summary>
        [ObservableProperty]
        private string bps1ErrorMsg = string.Empty;

        /// <summary>
        /// Localized text that shows the current MinBps1 and MaxBps1.
        /// </summary>
        [ObservableProperty]
        private string bps1RangeInfo = string.Empty;

        /// <summary>
        /// Stream 2 counterparts of the Stream 1 members above follow, with the same rules.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<int> enc2Items = new ObservableCollection<int>();

        [ObservableProperty]
        private ObservableCollection<int?> encLevel2Items = new ObservableCollection<int?>();

        [ObservableProperty]
        private ObservableCollection<string> res2Items = new ObservableCollection<string>();

        [ObservableProperty]
        private ObservableCollection<int> fps2Items = new ObservableCollection<int>();

        [ObservableProperty]
        private ObservableCollection<int> iframe2Items = new ObservableCollection<int>();

        [ObservableProperty]
        private ObservableCollection<int?> bitType2Items = new ObservableCollection<int?>();

        /// <summary>
        /// Changing it runs UpdateStreamSettingsOnVEnc2Change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Bps2RangeInfo))]
        private int enc2SelectedItem;

        [ObservableProperty]
        private int? encLevel2SelectedItem;

        /// <summary>
        /// Changing it runs UpdateStreamSettingsOnRes2Change, which loads the Stream 2 bitrate
        /// bounds.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Bps2RangeInfo))]
        private string res2SelectedItem = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsBitType2VBR))]
        private int bitType2SelectedItem;

        [ObservableProperty]
        private int minBps2;

        [ObservableProperty]
        private int maxBps2;

        /// <summary>
        /// Stream 2 bitrate text, validated against MinBps2..MaxBps2 on each change.
        /// </summary>
        [ObservableProperty]
        private string bps2 = string.Empty;

        [ObservableProperty]
        private bool isBps2InRange = true;

        [ObservableProperty]
        private string bps2ErrorMsg = string.Empty;

        [ObservableProperty]
        private string bps2RangeInfo = string.Empty;

        /// <summary>
        /// Stream 3 counterparts follow, with the same rules as Streams 1 and 2.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<int> enc3Items = new ObservableCollection<int>();

        [ObservableProperty]
        private ObservableCollection<int?> encLevel3Items = new ObservableCollection<int?>();

        [ObservableProperty]
        private ObservableCollection<string> res3Items = new ObservableCollection<string>();

        [ObservableProperty]
        private ObservableCollection<int> fps3Items = new ObservableCollection<int>();

        [ObservableProperty]
        private ObservableCollection<int> iframe3Items = new ObservableCollection<int>();

        [ObservableProperty]
        private ObservableCollection<int?> bitType3Items = new ObservableCollection<int?>();

        /// <summary>
        /// Changing it runs UpdateStreamSettingsOnVEnc3Change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Bps3RangeInfo))]
        private int enc3SelectedItem;

        [ObservableProperty]
        private int? encLevel3SelectedItem;

        /// <summary>
        /// Changing it runs UpdateStreamSettingsOnRes3Change, which loads the Stream 3 bitrate
        /// bounds.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Bps3RangeInfo))]
        private string res3SelectedItem = string.Empty;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsBitType3VBR))]
        private int bitType3SelectedItem;

        [ObservableProperty]
        private int minBps3;

        [ObservableProperty]
        private int maxBps3;

        /// <summary>
        /// Stream 3 bitrate text, validated against MinBps3..MaxBps3 on each change.
        /// </summary>
        [ObservableProperty]
        private string bps3 = string.Empty;

        [ObservableProperty]
        private bool isBps3InRange = true;

        [ObservableProperty]
        private string bps3ErrorMsg = string.Empty;

        [ObservableProperty]
        private string bps3RangeInfo = string.Empty;

        // Tracks whether the Cam's Capabilities has been fetched
        private bool isCamCapabilitiesFetched;

        // Stream 1 FPS guard: while WDR is on, a change of Stream 1 to 60 fps is
        // reverted to the last non-60 value.
        private StreamSettings.StreamSettingsItem? observedStream1Item;
        /// <summary>
        /// Starts null. If no non-60 value has been seen when a revert is needed, the revert uses
        /// 30.
        /// </summary>
        private int? lastNon60Stream1Fps;

        // Suppresses the WDR tie-break while reading back the camera-applied Stream[0].Fps.
        private bool suppressStream1FpsTieBreak;
        // Suppresses entire Stream 1 FPS guard while we read back the camera-applied
        // Stream[0].Fps from an imported / Refresh-fetched settings snapshot.
        private bool suppressStream1FpsGuard;

        /// <summary>
        /// Sets fixed codec, resolution and bit type lists. Fps, I-frame and bitrate bounds stay
        /// empty or zero until capabilities are fetched and a codec handler runs.
        /// </summary>
        public StreamSettingsTabViewModel()
        {
            // Snapshot of the application-wide service object at construction time.
            ModelServices = App.ModelServices;

            // Empty capability lists, so the Count checks and indexing stay on valid objects until
            // FetchStreamCapabilities replaces them.
            Stream1Capab = new List<VideoCapabilitiesElementData>();
            Stream2Capab = new List<VideoCapabilitiesElementData>();
            Stream3Capab = new List<VideoCapabilitiesElementData>();

            // Assigning through the property runs OnStreamSettingsChanged once. A new
            // StreamSettings presumably has no Data yet, so the guard stays unhooked until a
            // fetch.
            StreamSettings = new StreamSettings();

            // Same codec set offered for every stream; which codec each value is, is decided by
            // HelperMethods.IsH265/IsH264/IsMjpeg.
            Enc1Items = new ObservableCollection<int>
            {
                8, 1, 2
            };
            // Each stream gets its own resolution list from Constants, because the streams support
            // different sizes.
            Res1Items = Constants.Stream1ResItems;

            // Two bit types for Stream 1; the value 2 is the one IsBitType1VBR reports as VBR.
            BitType1Items = new ObservableCollection<int?>
            {
                1, 2
            };


            Enc2Items = new ObservableCollection<int>
            {
                8, 1, 2
            };
            Res2Items = Constants.Stream2ResItems;

            BitType2Items = new ObservableCollection<int?>
            {
                1, 2
            };

            Enc3Items = new ObservableCollection<int>
            {
                8, 1, 2
            };

            Res3Items = Constants.Stream3ResItems;

            BitType3Items = new ObservableCollection<int?>
            {
                1, 2
            };

            // Initial localization-dependent texts
            LocalizationManager.Instance.PropertyChanged += new PropertyChangedEventHandler(OnLocalizationChanged);
            // Formats the range texts once with MinBps and MaxBps still at 0. They are rewritten
            // when the bounds change or the culture changes.
            UpdateBps1RangeInfo();
            UpdateBps2RangeInfo();
            UpdateBps3RangeInfo();
        }

        /// <summary>
        /// Read through L on each access, so the tooltip follows the current culture when the
        /// binding re-reads it.
        /// </summary>
        public string RefreshStreamSettingsButtonTooltip
        {
            get
            {
                return L("ViewModel.StreamSettingsTabViewModel.Tooltip.RefreshStreamSettings");
            }
        }
        public string ApplyStreamSettingsButtonTooltip
        {
            get
            {
                return L("ViewModel.StreamSettingsTabViewModel.Tooltip.ApplyStreamSettings");
            }
        }

        // Convenience properties to compare against variables when updating bitrate range
        public bool IsBitType1VBR
        {
            get
            {
                // Compared against the raw value 2 that the bit type lists offer.
                return BitType1SelectedItem == 2;
            }
        }

        public bool IsBitType2VBR
        {
            get
            {
                return BitType2SelectedItem == 2;
            }
        }

        public bool IsBitType3VBR
        {
            get
            {
                return BitType3SelectedItem == 2;
            }
        }

        /// <summary>
        /// Triggers a fresh GET of stream settings from the camera and returns the
        /// Stream[0].Fps reported by the camera.
        ///
        /// Returns null when no stream data is available.
        /// </summary>
        public async Task<int?> FetchActualStream1FpsAsync()
        {
            // Both suppress flags are set before the fetch so that loading the new snapshot
            // neither turns WDR off nor shows the WDR conflict dialog for the read-back fps.
            try
            {
                suppressStream1FpsTieBreak = true;
                suppressStream1FpsGuard = true;
                // FetchStreamSettingsAsync catches its own errors. On failure StreamSettings is
                // not replaced, so the value returned below comes from the settings already
                // loaded.
                await FetchStreamSettingsAsync();
                // Read after UpdateStreamParams has restored the camera-reported Fps over the
                // codec handler's default.
                return StreamSettings?.Data?.Length > 0
                    ? StreamSettings.Data[0].Fps
                    : null;
            }
            finally
            {
                // Cleared in finally so that an exception cannot leave the guard or the tie-break
                // switched off for the rest of the session.
                suppressStream1FpsGuard = false;
                suppressStream1FpsTieBreak = false;
            }
        }

        ///
        /// VIDEO ENCODING
        ///

        [RelayCommand]
        public void UpdateStreamSettingsOnVEnc1Change()
        {
            // Nothing to update before the first fetch has filled Data.
            if (StreamSettings.Data == null)
            {
                return;
            }

            // Writes the codec straight into the model so that an apply sends it even if no other
            // field changes.
            StreamSettings.Data[0].VEnc = Enc1SelectedItem; // Update the stream settings variable

            int enc = Enc1SelectedItem;
            int h = StreamSettings.Data[0].Height;
            int w = StreamSettings.Data[0].Width;
            // Reads the CVBS video standard from the device settings tab through the main window's
            // DataContext; this cast assumes the main window is already built.
            int videoStandard = ((MainWindowViewModel)App.WindowManager.MainView.DataContext)
                                 .DeviceSettingsTabVm.CvbsSettings.VideoSystem;
            // Every video standard other than NTSC is treated as PAL for the rated frame rate.
            int ratedFps1 = videoStandard == (int)VideoSystemEnum.NTSC ? Constants.FPS_NTSC : Constants.FPS_PAL;

            // Stays null until capabilities are fetched. Each branch then updates only the encoder
            // level and returns before touching fps, I-frame or bitrate ranges.
            BaseCapData? baseCap = null;
            if (isCamCapabilitiesFetched)
            {
                baseCap = new BaseCapData();
            }


            // Each branch picks the matching entry of Stream1Capab (H265 → [0], H264 → [1], MJPEG
            // → [2]) and the BaseCap entry for the current size (1080p → [0], 720p → [1]).
            if (HelperMethods.IsH265(enc))
            {
                // H265 offers a single level, and HighLevel is selected.
                EncLevel1Items = new ObservableCollection<int?>() { 2 };
                EncLevel1SelectedItem = (int?)EncoderLevelDataType.HighLevel;
                // Written as well, since the change handler does not run when HighLevel was
                // already selected.
                StreamSettings.Data[0].VEncLevel = (int)EncoderLevelDataType.HighLevel;

                // Without capabilities the level is still enforced, but the ranges are left as
                // they were.
                if (baseCap == null)
                {
                    return;
                }

                // If the size is neither 1920x1080 nor 1280x720, baseCap keeps the BaseCapData
                // created above, and the ranges below come from its default values.
                if (w == 1920 && h == 1080)
                {
                    baseCap = Stream1Capab[0].BaseCap[0];
                    // Setting the resolution runs UpdateStreamSettingsOnRes1Change when the value
                    // differs, which also loads MinBps1/MaxBps1; the bounds are set again at the
                    // end of this branch.
                    Res1SelectedItem = Constants.RES1080P;
                }
                else if (w == 1280 && h == 720)
                {
                    baseCap = Stream1Capab[0].BaseCap[1];
                    Res1SelectedItem = Constants.RES720P;
                }

                // Candidates start at MinFps; only those up to the rated rate plus MaxFps itself
                // are kept. Example: MinFps 1, MaxFps 60, rated 30 gives 1..30 and 60.
                Fps1Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinFps, baseCap.MaxFps)
                                                      .Select(i => (int)i)
                                                      .Where(i => i <= ratedFps1 || i == baseCap.MaxFps)
                                                      .ToList());
                // A codec switch resets Stream 1 to the rated rate. The fps guard's
                // PropertyChanged handler on Data[0] sees this write unless it is suppressed.
                StreamSettings.Data[0].Fps = ratedFps1;
                // Lists the I-frame intervals starting at MinInval, built the same way as the fps
                // list.
                Iframe1Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinInval, baseCap.MaxInval)
                                                       .Select(i => (int)i)
                                                       .ToList());
                // A codec switch also resets the I-frame interval to IFrame60 for Stream 1.
                StreamSettings.Data[0].IfInt = (int)StreamSettings.IFrameInterval.IFrame60;
                // Bounds for the bitrate text box; setting them re-validates Bps1 and refreshes
                // the range text.
                MinBps1 = baseCap.MinBps;
                MaxBps1 = baseCap.MaxBps;
                return;
            }
            else if (HelperMethods.IsH264(enc))
            {
                // The level is read first: replacing the list makes the level box write its old
                // selection back into the settings.
                int level = StreamSettings.Data[0].VEncLevel;
                // H264 offers three levels.
                EncLevel1Items = new ObservableCollection<int?>() { 1, 2, 3 };
                // Restores the level read before the list was replaced.
                EncLevel1SelectedItem = level; // Set Level to settings' data

                // A stored BaselineLevel, for example one kept from an MJPEG setting, is moved up
                // to MainLevel, and its change handler writes MainLevel into Data[0].
                if (EncLevel1SelectedItem == (int)EncoderLevelDataType.BaselineLevel) // Enforce H264 to use MainLevel
                    EncLevel1SelectedItem = (int)EncoderLevelDataType.MainLevel;

                // Same early exit as the H265 branch when capabilities are missing.
                if (baseCap == null)
                {
                    return;
                }

                if (w == 1920 && h == 1080)
                {
                    // Stream1Capab[1] supplies the H264 ranges for the matching resolution.
                    baseCap = Stream1Capab[1].BaseCap[0];
                    Res1SelectedItem = Constants.RES1080P;
                }
                else if (w == 1280 && h == 720)
                {
                    baseCap = Stream1Capab[1].BaseCap[1];
                    Res1SelectedItem = Constants.RES720P;
                }

                Fps1Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinFps, baseCap.MaxFps)
                                                      .Select(i => (int)i)
                                                      .Where(i => i <= ratedFps1 || i == baseCap.MaxFps)
                                                      .ToList());
                StreamSettings.Data[0].Fps = ratedFps1;
                Iframe1Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinInval, baseCap.MaxInval)
                                                      .Select(i => (int)i)
                                                      .ToList());
                StreamSettings.Data[0].IfInt = (int)StreamSettings.IFrameInterval.IFrame60;
                MinBps1 = baseCap.MinBps;
                MaxBps1 = baseCap.MaxBps;
                return;
            }
            else if (HelperMethods.IsMjpeg(enc))
            {
                // MJPEG offers only level 0, and BaselineLevel is selected and written into the
                // model directly.
                EncLevel1Items = new ObservableCollection<int?>() { 0 };
                EncLevel1SelectedItem = (int?)EncoderLevelDataType.BaselineLevel;
                StreamSettings.Data[0].VEncLevel = (int)EncoderLevelDataType.BaselineLevel;

                if (baseCap == null)
                {
                    return;
                }

                if (w == 1920 && h == 1080)
                {
                    // Stream1Capab[2] supplies the MJPEG ranges.
                    baseCap = Stream1Capab[2].BaseCap[0];
                    Res1SelectedItem = Constants.RES1080P;
                }
                else if (w == 1280 && h == 720)
                {
                    baseCap = Stream1Capab[2].BaseCap[1];
                    Res1SelectedItem = Constants.RES720P;
                }

                Fps1Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinFps, baseCap.MaxFps)
                                                      .Select(i => (int)i)
                                                      .Where(i => i <= ratedFps1 || i == baseCap.MaxFps)
                                                      .ToList());
                // MJPEG resets Stream 1 to Fps12 instead of the rated rate.
                StreamSettings.Data[0].Fps = (int)StreamSettings.FpsInterval.Fps12;
                // MJPEG allows only IFrame0, so the list holds that one value and the model is set
                // to it.
                Iframe1Items = new ObservableCollection<int>() { (int)StreamSettings.IFrameInterval.IFrame0 };
                StreamSettings.Data[0].IfInt = (int)StreamSettings.IFrameInterval.IFrame0;
                MinBps1 = baseCap.MinBps;
                MaxBps1 = baseCap.MaxBps;
            }
        }

        [RelayCommand]
        public void UpdateStreamSettingsOnRes1Change()
        {
            if (StreamSettings.Data == null)
            {
                return;
            }

            // Keeps the model's codec in step in case this handler runs without a codec change
            // having been handled first.
            StreamSettings.Data[0].VEnc = Enc1SelectedItem; // Update the stream settings variable

            int enc = Enc1SelectedItem;
            string res = Res1SelectedItem;

            // Requires fetched capabilities; before that the bitrate bounds keep their current
            // values.
            BaseCapData baseCap;
            if (isCamCapabilitiesFetched)
            {
                baseCap = new BaseCapData();
            }
            else
            {
                return;
            }


            // Same codec and resolution indexing as the codec handler. A resolution string
            // matching neither constant leaves the BaseCapData created above.
            if (HelperMethods.IsH265(enc))
            {
                if (res == Constants.RES1080P)
                {
                    baseCap = Stream1Capab[0].BaseCap[0];
                }
                else if (res == Constants.RES720P)
                {
                    baseCap = Stream1Capab[0].BaseCap[1];
                }
            }
            else if (HelperMethods.IsH264(enc))
            {
                if (res == Constants.RES1080P)
                {
                    baseCap = Stream1Capab[1].BaseCap[0];
                }
                else if (res == Constants.RES720P)
                {
                    baseCap = Stream1Capab[1].BaseCap[1];
                }
            }
            else if (HelperMethods.IsMjpeg(enc))
            {
                if (res == Constants.RES1080P)
                {
                    baseCap = Stream1Capab[2].BaseCap[0];
                }
                else if (res == Constants.RES720P)
                {
                    baseCap = Stream1Capab[2].BaseCap[1];
                }
            }

            // Only the bitrate bounds depend on resolution here; fps and I-frame lists are rebuilt
            // only on a codec change.
            MinBps1 = baseCap.MinBps;
            MaxBps1 = baseCap.MaxBps;
        }

        [RelayCommand]
        public void UpdateStreamSettingsOnVEnc2Change()
        {
            if (StreamSettings.Data == null)
            {
                return;
            }

            // Stream 2 version of the codec handler. It works on Data[1] and Stream2Capab with
            // five resolutions.
            StreamSettings.Data[1].VEnc = Enc2SelectedItem; // Update the stream settings variable

            int enc = Enc2SelectedItem;
            int h = StreamSettings.Data[1].Height;
            int w = StreamSettings.Data[1].Width;
            // Same CVBS lookup as for Stream 1; the result only feeds the fps filter below.
            int videoStandard = ((MainWindowViewModel)App.WindowManager.MainView.DataContext)
                                 .DeviceSettingsTabVm.CvbsSettings.VideoSystem;
            int ratedFps2 = videoStandard == (int)VideoSystemEnum.NTSC ? Constants.FPS_NTSC : Constants.FPS_PAL;

            // Null until capabilities are fetched, which ends each branch after the level update.
            BaseCapData? baseCap = null;
            if (isCamCapabilitiesFetched)
            {
                baseCap = new BaseCapData();
            }


            if (HelperMethods.IsH265(enc))
            {
                // H265 offers one level. Unlike the Stream 1 handler, Data[1].VEncLevel is written
                // only through the level change handler when the selection actually changes.
                EncLevel2Items = new ObservableCollection<int?>() { 2 };
                EncLevel2SelectedItem = (int?)EncoderLevelDataType.HighLevel;

                if (baseCap == null)
                {
                    return;
                }

                // D1 is matched by width 704 with either height 480 or 576, so both video
                // standards map to BaseCap[0]. CIF likewise accepts 240 or 288.
                if (w == 704 && (h == 480 || h == 576))
                {
                    baseCap = Stream2Capab[0].BaseCap[0];
                    Res2SelectedItem = Constants.RESD1;
                }
                else if (w == 640 && h == 480)
                {
                    baseCap = Stream2Capab[0].BaseCap[1];
                    Res2SelectedItem = Constants.RESVGA;
                }
                else if (w == 640 && h == 360)
                {
                    baseCap = Stream2Capab[0].BaseCap[2];
                    Res2SelectedItem = Constants.RESNHD;
                }
                else if (w == 352 && (h == 240 || h == 288))
                {
                    baseCap = Stream2Capab[0].BaseCap[3];
                    Res2SelectedItem = Constants.RESCIF;
                }
                else if (w == 320 && h == 240)
                {
                    baseCap = Stream2Capab[0].BaseCap[4];
                    Res2SelectedItem = Constants.RESQVGA;
                }

                // Same fps filter as Stream 1, using Stream 2's rated rate.
                Fps2Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinFps, baseCap.MaxFps)
                                                      .Select(i => (int)i)
                                                      .Where(i => i <= ratedFps2 || i == baseCap.MaxFps)
                                                      .ToList());
                // Stream 2 is reset to Fps15 and IFrame30 on a switch to H265 or H264.
                StreamSettings.Data[1].Fps = (int)StreamSettings.FpsInterval.Fps15;
                Iframe2Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinInval, baseCap.MaxInval)
                                                      .Select(i => (int)i)
                                                      .ToList());
                StreamSettings.Data[1].IfInt = (int)StreamSettings.IFrameInterval.IFrame30;
                MinBps2 = baseCap.MinBps;
                MaxBps2 = baseCap.MaxBps;
                return;
            }
            else if (HelperMethods.IsH264(enc))
            {
                // Read before replacing the list, for the same reason as in the Stream 1 H264
                // branch.
                int level = StreamSettings.Data[1].VEncLevel;
                EncLevel2Items = new ObservableCollection<int?>() { 1, 2, 3 };
                EncLevel2SelectedItem = level; // Set Level to settings' data

                // Stream 2 also moves a stored BaselineLevel up to MainLevel under H264.
                if (EncLevel2SelectedItem == (int)EncoderLevelDataType.BaselineLevel) // Enforce H264 to use MainLevel
                    EncLevel2SelectedItem = (int)EncoderLevelDataType.MainLevel;

                if (baseCap == null)
                {
                    return;
                }

                if (w == 704 && (h == 480 || h == 576))
                {
                    baseCap = Stream2Capab[1].BaseCap[0];
                    Res2SelectedItem = Constants.RESD1;
                }
                else if (w == 640 && h == 480)
                {
                    baseCap = Stream2Capab[1].BaseCap[1];
                    Res2SelectedItem = Constants.RESVGA;
                }
                else if (w == 640 && h == 360)
                {
                    baseCap = Stream2Capab[1].BaseCap[2];
                    Res2SelectedItem = Constants.RESNHD;
                }
                else if (w == 352 && (h == 240 || h == 288))
                {
                    baseCap = Stream2Capab[1].BaseCap[3];
                    Res2SelectedItem = Constants.RESCIF;
                }
                else if (w == 320 && h == 240)
                {
                    baseCap = Stream2Capab[1].BaseCap[4];
                    Res2SelectedItem = Constants.RESQVGA;
                }

                Fps2Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinFps, baseCap.MaxFps)
                                                      .Select(i => (int)i)
                                                      .Where(i => i <= ratedFps2 || i == baseCap.MaxFps)
                                                      .ToList());
                StreamSettings.Data[1].Fps = (int)StreamSettings.FpsInterval.Fps15;
                Iframe2Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinInval, baseCap.MaxInval)
                                                      .Select(i => (int)i)
                                                      .ToList());
                StreamSettings.Data[1].IfInt = (int)StreamSettings.IFrameInterval.IFrame30;
                MinBps2 = baseCap.MinBps;
                MaxBps2 = baseCap.MaxBps;
                return;
            }
            else if (HelperMethods.IsMjpeg(enc))
            {
                // MJPEG: single level 0 with BaselineLevel selected.
                EncLevel2Items = new ObservableCollection<int?>() { 0 };
                EncLevel2SelectedItem = (int?)EncoderLevelDataType.BaselineLevel;

                if (baseCap == null)
                {
                    return;
                }

                if (w == 704 && (h == 480 || h == 576))
                {
                    baseCap = Stream2Capab[2].BaseCap[0];
                    Res2SelectedItem = Constants.RESD1;
                }
                else if (w == 640 && h == 480)
                {
                    baseCap = Stream2Capab[2].BaseCap[1];
                    Res2SelectedItem = Constants.RESVGA;
                }
                else if (w == 640 && h == 360)
                {
                    baseCap = Stream2Capab[2].BaseCap[2];
                    Res2SelectedItem = Constants.RESNHD;
                }
                else if (w == 352 && (h == 240 || h == 288))
                {
                    baseCap = Stream2Capab[2].BaseCap[3];
                    Res2SelectedItem = Constants.RESCIF;
                }
                else if (w == 320 && h == 240)
                {
                    baseCap = Stream2Capab[2].BaseCap[4];
                    Res2SelectedItem = Constants.RESQVGA;
                }

                Fps2Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinFps, baseCap.MaxFps)
                                                      .Select(i => (int)i)
                                                      .Where(i => i <= ratedFps2 || i == baseCap.MaxFps)
                                                      .ToList());
                // MJPEG resets Stream 2 to Fps12 and the single IFrame0 interval.
                StreamSettings.Data[1].Fps = (int)StreamSettings.FpsInterval.Fps12;
                Iframe2Items = new ObservableCollection<int>() { (int)StreamSettings.IFrameInterval.IFrame0 };
                StreamSettings.Data[1].IfInt = (int)StreamSettings.IFrameInterval.IFrame0;
                MinBps2 = baseCap.MinBps;
                MaxBps2 = baseCap.MaxBps;
            }
        }

        [RelayCommand]
        public void UpdateStreamSettingsOnRes2Change()
        {
            if (StreamSettings.Data == null)
            {
                return;
            }

            // Stream 2 version of the resolution handler; only the bitrate bounds follow the
            // resolution.
            StreamSettings.Data[1].VEnc = Enc2SelectedItem; // Update the stream settings variable

            int enc = Enc2SelectedItem;
            string res = Res2SelectedItem;

            BaseCapData baseCap;
            if (isCamCapabilitiesFetched)
            {
                baseCap = new BaseCapData();
            }
            else
            {
                return;
            }


            // BaseCap index follows the Stream 2 resolution order: D1 0, VGA 1, nHD 2, CIF 3, QVGA
            // 4.
            if (HelperMethods.IsH265(enc))
            {
                if (res == Constants.RESD1)
                {
                    baseCap = Stream2Capab[0].BaseCap[0];
                }
                else if (res == Constants.RESVGA)
                {
                    baseCap = Stream2Capab[0].BaseCap[1];
                }
                else if (res == Constants.RESNHD)
                {
                    baseCap = Stream2Capab[0].BaseCap[2];
                }
                else if (res == Constants.RESCIF)
                {
                    baseCap = Stream2Capab[0].BaseCap[3];
                }
                else if (res == Constants.RESQVGA)
                {
                    baseCap = Stream2Capab[0].BaseCap[4];
                }
            }
            else if (HelperMethods.IsH264(enc))
            {
                if (res == Constants.RESD1)
                {
                    baseCap = Stream2Capab[1].BaseCap[0];
                }
                else if (res == Constants.RESVGA)
                {
                    baseCap = Stream2Capab[1].BaseCap[1];
                }
                else if (res == Constants.RESNHD)
                {
                    baseCap = Stream2Capab[1].BaseCap[2];
                }
                else if (res == Constants.RESCIF)
                {
                    baseCap = Stream2Capab[1].BaseCap[3];
                }
                else if (res == Constants.RESQVGA)
                {
                    baseCap = Stream2Capab[1].BaseCap[4];
                }
            }
            else if (HelperMethods.IsMjpeg(enc))
            {
                if (res == Constants.RESD1)
                {
                    baseCap = Stream2Capab[2].BaseCap[0];
                }
                else if (res == Constants.RESVGA)
                {
                    baseCap = Stream2Capab[2].BaseCap[1];
                }
                else if (res == Constants.RESNHD)
                {
                    baseCap = Stream2Capab[2].BaseCap[2];
                }
                else if (res == Constants.RESCIF)
                {
                    baseCap = Stream2Capab[2].BaseCap[3];
                }
                else if (res == Constants.RESQVGA)
                {
                    baseCap = Stream2Capab[2].BaseCap[4];
                }
            }

            // A resolution string matching none of the five constants leaves the default
            // BaseCapData values here.
            MinBps2 = baseCap.MinBps;
            MaxBps2 = baseCap.MaxBps;
        }

        [RelayCommand]
        public void UpdateStreamSettingsOnVEnc3Change()
        {
            if (StreamSettings.Data == null)
            {
                return;
            }

            // Stream 3 version of the codec handler. It works on Data[2] and Stream3Capab with
            // three resolutions.
            StreamSettings.Data[2].VEnc = Enc3SelectedItem; // Update the stream settings variable

            int enc = Enc3SelectedItem;
            int h = StreamSettings.Data[2].Height;
            int w = StreamSettings.Data[2].Width;
            int videoStandard = ((MainWindowViewModel)App.WindowManager.MainView.DataContext)
                                 .DeviceSettingsTabVm.CvbsSettings.VideoSystem;
            int ratedFps3 = videoStandard == (int)VideoSystemEnum.NTSC ? Constants.FPS_NTSC : Constants.FPS_PAL;

            // Null until capabilities are fetched, which ends each branch after the level update.
            BaseCapData? baseCap = null;
            if (isCamCapabilitiesFetched)
            {
                baseCap = new BaseCapData();
            }


            if (HelperMethods.IsH265(enc))
            {
                // H265 offers one level, HighLevel.
                EncLevel3Items = new ObservableCollection<int?>() { 2 };
                EncLevel3SelectedItem = (int?)EncoderLevelDataType.HighLevel;

                if (baseCap == null)
                {
                    return;
                }

                // BaseCap index follows the Stream 3 resolution order: VGA 0, CIF 1, QVGA 2. CIF
                // accepts either height 240 or 288.
                if (w == 640 && h == 480)
                {
                    baseCap = Stream3Capab[0].BaseCap[0];
                    Res3SelectedItem = Constants.RESVGA;
                }
                else if (w == 352 && (h == 240 || h == 288))
                {
                    baseCap = Stream3Capab[0].BaseCap[1];
                    Res3SelectedItem = Constants.RESCIF;
                }
                else if (w == 320 && h == 240)
                {
                    baseCap = Stream3Capab[0].BaseCap[2];
                    Res3SelectedItem = Constants.RESQVGA;
                }
                // Same fps filter as the other streams, using Stream 3's rated rate.
                Fps3Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinFps, baseCap.MaxFps)
                                                      .Select(i => (int)i)
                                                      .Where(i => i <= ratedFps3 || i == baseCap.MaxFps)
                                                      .ToList());
                // Stream 3 is reset to Fps12 for every codec; H265 and H264 also get IFrame30.
                StreamSettings.Data[2].Fps = (int)StreamSettings.FpsInterval.Fps12;
                Iframe3Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinInval, baseCap.MaxInval)
                                                      .Select(i => (int)i)
                                                      .ToList());
                StreamSettings.Data[2].IfInt = (int)StreamSettings.IFrameInterval.IFrame30;

                MinBps3 = baseCap.MinBps;
                MaxBps3 = baseCap.MaxBps;
            }
            else if (HelperMethods.IsH264(enc))
            {
                // Read before replacing the list, as in the other H264 branches.
                int level = StreamSettings.Data[2].VEncLevel;
                EncLevel3Items = new ObservableCollection<int?>() { 1, 2, 3 };
                EncLevel3SelectedItem = level; // Set Level to settings' data

                if (EncLevel3SelectedItem == (int)EncoderLevelDataType.BaselineLevel) // Enforce H264 to use MainLevel
                    EncLevel3SelectedItem = (int?)EncoderLevelDataType.MainLevel;

                if (baseCap == null)
                {
                    return;
                }

                if (w == 640 && h == 480)
                {
                    baseCap = Stream3Capab[1].BaseCap[0];
                    Res3SelectedItem = Constants.RESVGA;
                }
                else if (w == 352 && (h == 240 || h == 288))
                {
                    baseCap = Stream3Capab[1].BaseCap[1];
                    Res3SelectedItem = Constants.RESCIF;
                }
                else if (w == 320 && h == 240)
                {
                    baseCap = Stream3Capab[1].BaseCap[2];
                    Res3SelectedItem = Constants.RESQVGA;
                }
                Fps3Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinFps, baseCap.MaxFps)
                                                      .Select(i => (int)i)
                                                      .Where(i => i <= ratedFps3 || i == baseCap.MaxFps)
                                                      .ToList());
                StreamSettings.Data[2].Fps = (int)StreamSettings.FpsInterval.Fps12;
                Iframe3Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinInval, baseCap.MaxInval)
                                                      .Select(i => (int)i)
                                                      .ToList());
                StreamSettings.Data[2].IfInt = (int)StreamSettings.IFrameInterval.IFrame30;
                MinBps3 = baseCap.MinBps;
                MaxBps3 = baseCap.MaxBps;
            }
            else if (HelperMethods.IsMjpeg(enc))
            {
                // MJPEG: single level 0 with BaselineLevel selected.
                EncLevel3Items = new ObservableCollection<int?>() { 0 };
                EncLevel3SelectedItem = (int?)EncoderLevelDataType.BaselineLevel;

                if (baseCap == null)
                {
                    return;
                }

                if (w == 640 && h == 480)
                {
                    baseCap = Stream3Capab[2].BaseCap[0];
                    Res3SelectedItem = Constants.RESVGA;
                }
                else if (w == 352 && (h == 240 || h == 288))
                {
                    baseCap = Stream3Capab[2].BaseCap[1];
                    Res3SelectedItem = Constants.RESCIF;
                }
                else if (w == 320 && h == 240)
                {
                    baseCap = Stream3Capab[2].BaseCap[2];
                    Res3SelectedItem = Constants.RESQVGA;
                }
                Fps3Items = new ObservableCollection<int>(Enumerable.Range(baseCap.MinFps, baseCap.MaxFps)
                                                      .Select(i => (int)i)
                                                      .Where(i => i <= ratedFps3 || i == baseCap.MaxFps)
                                                      .ToList());
                StreamSettings.Data[2].Fps = (int)StreamSettings.FpsInterval.Fps12;
                // MJPEG allows only IFrame0 on Stream 3 as well.
                Iframe3Items = new ObservableCollection<int>() { (int)StreamSettings.IFrameInterval.IFrame0 };
                StreamSettings.Data[2].IfInt = (int)StreamSettings.IFrameInterval.IFrame0;
                MinBps3 = baseCap.MinBps;
                MaxBps3 = baseCap.MaxBps;
            }
        }

        [RelayCommand]
        public void UpdateStreamSettingsOnRes3Change()
        {
            if (StreamSettings.Data == null)
            {
                return;
            }

            // Stream 3 version of the resolution handler.
            StreamSettings.Data[2].VEnc = Enc3SelectedItem; // Update the stream settings variable

            int enc = Enc3SelectedItem;
            string res = Res3SelectedItem;

            BaseCapData baseCap;
            if (isCamCapabilitiesFetched)
            {
                baseCap = new BaseCapData();
            }
            else
            {
                return;
            }


            // Same indexing as UpdateStreamSettingsOnVEnc3Change, keyed by the selected resolution
            // string instead of width and height.
            if (HelperMethods.IsH265(enc))
            {
                if (res == Constants.RESVGA)
                {
                    baseCap = Stream3Capab[0].BaseCap[0];
                }
                else if (res == Constants.RESCIF)
                {
                    baseCap = Stream3Capab[0].BaseCap[1];
                }
                else if (res == Constants.RESQVGA)
                {
                    baseCap = Stream3Capab[0].BaseCap[2];
                }
            }
            else if (HelperMethods.IsH264(enc))
            {
                if (res == Constants.RESVGA)
                {
                    baseCap = Stream3Capab[1].BaseCap[0];
                }
                else if (res == Constants.RESCIF)
                {
                    baseCap = Stream3Capab[1].BaseCap[1];
                }
                else if (res == Constants.RESQVGA)
                {
                    baseCap = Stream3Capab[1].BaseCap[2];
                }
            }
            else if (HelperMethods.IsMjpeg(enc))
            {
                if (res == Constants.RESVGA)
                {
                    baseCap = Stream3Capab[2].BaseCap[0];
                }
                else if (res == Constants.RESCIF)
                {
                    baseCap = Stream3Capab[2].BaseCap[1];
                }
                else if (res == Constants.RESQVGA)
                {
                    baseCap = Stream3Capab[2].BaseCap[2];
                }
            }

            // Loads the Stream 3 bitrate bounds, which re-validates Bps3 through OnMinBps3Changed
            // and OnMaxBps3Changed.
            MinBps3 = baseCap.MinBps;
            MaxBps3 = baseCap.MaxBps;
        }

        /// <summary>
        /// Runs the codec and resolution handlers for all three streams in order. Calling it after
        /// capabilities arrive fills the lists and bounds that were skipped before. The codec
        /// handlers also reset fps and I-frame interval to their defaults. Always returns true.
        /// </summary>
        public bool UpdateSettings()
        {
            UpdateStreamSettingsOnVEnc1Change();
            UpdateStreamSettingsOnRes1Change();
            UpdateStreamSettingsOnVEnc2Change();
            UpdateStreamSettingsOnRes2Change();
            UpdateStreamSettingsOnVEnc3Change();
            UpdateStreamSettingsOnRes3Change();
            return true;
        }

        /// <summary>
        /// Loads the camera's capabilities into the three per-stream lists. Returns false on any
        /// exception and keeps the previous lists and flag.
        /// </summary>
        public async Task<bool> FetchStreamCapabilities()
        {
            bool success = false;

            try
            {
                // The first VideoCapList entry is used, and its BaseStreamList entries 0, 1 and 2
                // map to streams 1, 2 and 3.
                VideoCapabilities stream = await App.ModelServices.GetVideoCapabilities();

                Stream1Capab = stream.VideoCapList[0].BaseStreamList[0].VideoCapabilities.ToList();
                Stream2Capab = stream.VideoCapList[0].BaseStreamList[1].VideoCapabilities.ToList();
                Stream3Capab = stream.VideoCapList[0].BaseStreamList[2].VideoCapabilities.ToList();

                // Set only after all three lists are assigned, so the handlers never see the flag
                // with partly loaded lists.
                isCamCapabilitiesFetched = true;
                success = true;
            }
            catch (FailedToCommunicateException ex)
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
        /// Refresh button command. It disables the buttons, marks the main window busy, reloads the
        /// settings and reports success in the status text.
        /// </summary>
        [RelayCommand]
        public async Task RefreshStreamSettingsButtonPressedAsync()
        {
            // Resolved before the try, so that any message box below has a parent window.
            Window parent = ResolveParentWindow(null);
            try
            {
                SetMainWindowBusy(true);
                StreamSettingsButtonsEnabled = false;
                // FetchStreamSettingsAsync reports failure by returning false; in that case no
                // status text is set.
                if (await FetchStreamSettingsAsync())
                {
                    UpdateActionStatusText("ViewModel.StreamSettingsTabViewModel.Status.StreamSettingsFetched");
                }
            }
            catch (FailedToCommunicateException ex)
            {
                // Connection failures, camera errors and other exceptions each get their own
                // message box title.
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.ConnectionError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (DalsanixException ex)
            {
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.CameraError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (Exception ex)
            {
                await MessageBox.Show(parent, ex.Message, "Generic Error", MessageBox.MessageBoxButtons.Ok);
            }
            finally
            {
                // Runs on success and on every error, so the buttons and busy state are always
                // restored.
                StreamSettingsButtonsEnabled = true;
                SetMainWindowBusy(false);
            }
        }

        /// <summary>
        /// Replaces StreamSettings with the camera's current settings and pushes them into the
        /// selected items. Returns false and only logs on any exception.
        /// </summary>
        public async Task<bool> FetchStreamSettingsAsync()
        {
            log.Info("Fetching stream settings from camera...");

            bool success = false;

            try
            {
                // This assignment runs OnStreamSettingsChanged before UpdateStreamParams, so the
                // fps guard and tie-break work on the new Data[0] while the selections still show
                // the old values.
                StreamSettings = await App.ModelServices.FetchSelectedStreamSettings();
                UpdateStreamParams();

                UpdateStreamParams();
                success = true;
            }
            catch (FailedToCommunicateException ex)
            {
                // Errors are logged only; callers learn of a failure through the false return.
                log.Error(ex.Message);
            }
            catch (DalsanixException ex)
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
        /// Copies the loaded model into the selected items for all three streams. Setting those
        /// items runs their change handlers, which also refill lists and bounds.
        /// </summary>
        public void UpdateStreamParams()
        {
            // Returns without changes when nothing has been loaded yet.
            if (StreamSettings == null || StreamSettings.Data == null)
            {
                return;
            }

            // The Toolkit raises the On...Changed handlers only when the new value differs from
            // the current one. Each codec handler runs only when the fetched codec is a different
            // one. A codec handler resets fps and I-frame interval to the codec's defaults, so the
            // values the camera reported are put back afterwards.
            var fetched = StreamSettings.Data.Take(3).Select(d => (d.Fps, d.IfInt)).ToArray();
            // Each assignment runs the codec handler if the value differs, and that handler
            // overwrites Fps and IfInt with codec defaults.
            Enc1SelectedItem = StreamSettings.Data[0].VEnc;

            Enc2SelectedItem = StreamSettings.Data[1].VEnc;

            Enc3SelectedItem = StreamSettings.Data[2].VEnc;

            // Keeps the caller's value, since FetchActualStream1FpsAsync already has the guard
            // suppressed and must still find it that way afterwards.
            bool guard = suppressStream1FpsGuard;
            try
            {
                // Restoring the camera's fps must not be taken as a user change to 60, which would
                // show the WDR dialog.
                suppressStream1FpsGuard = true;
                for (int i = 0; i < fetched.Length; i++)
                {
                    (StreamSettings.Data[i].Fps, StreamSettings.Data[i].IfInt) = fetched[i];
                }
            }
            finally
            {
                suppressStream1FpsGuard = guard;
            }

            // Stream 1 is matched by width alone: 1920 → 1080p, 1280 → 720p. Other widths leave
            // the selection unchanged.
            if (StreamSettings.Data[0].Width == 1920)
            {
                Res1SelectedItem = Constants.RES1080P;
            }
            else if (StreamSettings.Data[0].Width == 1280)
            {
                Res1SelectedItem = Constants.RES720P;
            }


            // Stream 2 accepts either height for D1 and CIF, because the height differs with the
            // video standard.
            if (StreamSettings.Data[1].Width == 704 && (StreamSettings.Data[1].Height == 480
                                                     || StreamSettings.Data[1].Height == 576))
            {
                Res2SelectedItem = Constants.RESD1;
            }
            else if (StreamSettings.Data[1].Width == 640 && StreamSettings.Data[1].Height == 480)
            {
                Res2SelectedItem = Constants.RESVGA;
            }
            else if (StreamSettings.Data[1].Width == 640 && StreamSettings.Data[1].Height == 360)
            {
                Res2SelectedItem = Constants.RESNHD;
            }
            else if (StreamSettings.Data[1].Width == 352 && (StreamSettings.Data[1].Height == 240
                                                          || StreamSettings.Data[1].Height == 288))
            {
                Res2SelectedItem = Constants.RESCIF;
            }
            else if (StreamSettings.Data[1].Width == 320 && StreamSettings.Data[1].Height == 240)
            {
                Res2SelectedItem = Constants.RESQVGA;
            }

            // Stream 3 uses the same size rules for its three resolutions.
            if (StreamSettings.Data[2].Width == 640 && StreamSettings.Data[2].Height == 480)
            {
                Res3SelectedItem = Constants.RESVGA;
            }
            else if (StreamSettings.Data[2].Width == 352 && (StreamSettings.Data[2].Height == 240
                                                          || StreamSettings.Data[2].Height == 288))
            {
                Res3SelectedItem = Constants.RESCIF;
            }
            else if (StreamSettings.Data[2].Width == 320 && StreamSettings.Data[2].Height == 240)
            {
                Res3SelectedItem = Constants.RESQVGA;
            }

            // Setting the bit types refreshes the IsBitTypeNVBR properties.
            BitType1SelectedItem = StreamSettings.Data[0].BitType;
            BitType2SelectedItem = StreamSettings.Data[1].BitType;
            BitType3SelectedItem = StreamSettings.Data[2].BitType;

            // Setting the bitrate texts re-validates them against the bounds loaded by the
            // resolution handlers above.
            Bps1 = StreamSettings.Data[0].Bps.ToString();
            Bps2 = StreamSettings.Data[1].Bps.ToString();
            Bps3 = StreamSettings.Data[2].Bps.ToString();
        }

        /// <summary>
        /// This method sends the changes done on the Settings Tab page, to the camera.
        /// Additionally, it updates the nessesary variables
        /// </summary>
        [RelayCommand]
        public async Task ApplyStreamSettingsButtonPressedAsync(Button? btn = null)
        {
            // Apply button command. It runs PushStreamSettingsAsync with the buttons disabled and
            // the window busy, then sets a status text for the result.
            try
            {
                SetMainWindowBusy(true);
                StreamSettingsButtonsEnabled = false;
                // A false result covers invalid bitrate input, camera errors, a missing parent
                // window and a camera that did not accept the settings. PushStreamSettingsAsync
                // has already shown any message box.
                if (await PushStreamSettingsAsync(btn))
                {
                    UpdateActionStatusText("ViewModel.StreamSettingsTabViewModel.Status.StreamSettingsApplied");
                    log.Info("Stream settings applied.");
                }
                else
                {
                    UpdateActionStatusText("ViewModel.StreamSettingsTabViewModel.Status.StreamSettingsApplyFailed");
                    log.Error("Failed to apply stream settings.");
                }
            }
            catch (Exception)
            {
                // Any exception that escapes the push ends the command quietly, and finally still
                // restores the buttons.
                return;
            }
            finally
            {
                StreamSettingsButtonsEnabled = true;
                SetMainWindowBusy(false);
            }
        }

        /// <summary>
        /// Validates the bitrate entries and copies the UI choices into StreamSettings. It then
        /// sends them with LiveView closed and the OSD preview stopped, and schedules both to
        /// resume. Returns true only when the camera call reports success.
        /// </summary>
        public async Task<bool> PushStreamSettingsAsync(Button? btn = null)
        {
            // Nothing is sent before a fetch has filled Data.
            if (StreamSettings == null || StreamSettings.Data == null)
            {
                return false;
            }

            // The button, when given, locates the window used as parent for message boxes. Without
            // a window the push does not start.
            Window? parent = ResolveParentWindow(btn);
            if (parent == null)
            {
                return false;
            }

            // Prefers the parent window's view model, falling back to GetMainWindowViewModel.
            MainWindowViewModel? mainVm = parent.DataContext as MainWindowViewModel
                                        ?? GetMainWindowViewModel();
            bool success = false;
            // Records whether LiveView was closed here, so the finally block reopens only what it
            // closed.
            bool liveViewWasOpen = false;
            try
            {
                // Close LiveView and stop the OSD preview while the new settings are applied.
                if (IsUserBitrateEntryValid())
                {
                    // Validation throws on bad input before LiveView is closed or the preview is
                    // stopped.
                    if (App.WindowManager.LiveView != null)
                    {
                        App.WindowManager.CloseLiveView();
                        liveViewWasOpen = true;
                        if (mainVm != null)
                            mainVm.LiveViewButtonEnabled = false;
                    }
                    mainVm?.DeviceSettingsTabVm.StopOSDPreview();
                    // Must run before the API call; the model carries only what the handlers wrote
                    // until the UI choices are copied in.
                    UpdateStreamSettingVariables();
                    // Success depends only on this call; all exceptions are shown in message boxes
                    // and leave success false.
                    success = await App.ModelServices.ApplyStreamSettings(StreamSettings);

                }

            }
            catch (UserInputException ex)
            {
                // The exception message lists every bad bitrate entry found by
                // IsUserBitrateEntryValid.
                log.Error("Invalid bitrate entry on Apply Settings: " + ex.Message);
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.UserInputError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (FailedToCommunicateException ex)
            {
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.ConnectionError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (DalsanixException ex)
            {
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.CameraError"), MessageBox.MessageBoxButtons.Ok);
            }
            catch (Exception ex)
            {
                log.Error("Error: " + ex.Message);
                await MessageBox.Show(parent, ex.Message, "Apply Stream Settings Error", MessageBox.MessageBoxButtons.Ok);
            }
            finally
            {
                // Reopen LiveView after 3 seconds if it was open before.
                if (liveViewWasOpen)
                    DispatcherTimer.RunOnce(() =>
                    {
                        // The LiveView button is disabled while the window is closed and enabled
                        // again just before the window reopens, three seconds after the push ends.
                        if (mainVm != null)
                            mainVm.LiveViewButtonEnabled = true;
                        App.WindowManager.OpenLiveViewWindow();
                    }, System.TimeSpan.FromSeconds(3));

                // Restart the OSD preview after 1 second.
                Action resyncOverlay = () => GetMainWindowViewModel()?.DeviceSettingsTabVm.StartOSDPreview();
                // The restart is scheduled after every push, including one that failed validation
                // and never stopped the preview. It resolves the main view model when the timer
                // fires.
                DispatcherTimer.RunOnce(resyncOverlay, System.TimeSpan.FromSeconds(1));
            }

            return success;
        }

        ///
        /// Misc functions
        ///

        public bool IsUserBitrateEntryValid()
        {
            // Checks all three bitrate texts and gathers every problem before throwing, so the
            // user sees all of them at once. Example: Bps1 "abc" and Bps2 "500" with range
            // 1000..8000 give two lines in one message.
            bool bps1Valid = true;
            bool bps2Valid = true;
            bool bps3Valid = true;
            string exceptionMessage = string.Empty;

            // A non-numeric text fails the parse, and its range is not checked.
            if (!int.TryParse(Bps1, out int bps1))
            {
                exceptionMessage += "Bps1 input not a valid number.\n";
                bps1Valid = false;
            }
            else
            {
                // Both bounds are inclusive, matching CheckBps1RangeValidationErrors.
                if (bps1 < MinBps1 || bps1 > MaxBps1)
                {
                    exceptionMessage += "Bps1 input out of allowable range.\n";
                    bps1Valid = false;
                }
            }

            if (!int.TryParse(Bps2, out int bps2))
            {
                exceptionMessage += "Bps2 input not a valid number.\n";
                bps2Valid = false;
            }
            else
            {
                if (bps2 < MinBps2 || bps2 > MaxBps2)
                {
                    exceptionMessage += "Bps2 input out of allowable range.\n";
                    bps2Valid = false;
                }
            }

            if (!int.TryParse(Bps3, out int bps3))
            {
                exceptionMessage += "Bps3 input not a valid number.";
                bps3Valid = false;
            }
            else
            {
                if (bps3 < MinBps3 || bps3 > MaxBps3)
                {
                    exceptionMessage += "Bps3 input out of allowable range.";
                    bps3Valid = false;
                }
            }

            // Throws UserInputException instead of returning false; PushStreamSettingsAsync
            // catches it and shows the message.
            if (!bps1Valid || !bps2Valid || !bps3Valid)
            {
                throw new UserInputException(exceptionMessage);
            }

            // Reached only when all three are valid, so this always returns true.
            return bps1Valid && bps2Valid && bps3Valid;
        }

        /// <summary>
        ///  Method is called whenever a settings file is imported.
        ///  It tries to apply the config of the settings file to the camera's.
        ///  Then it fetches the camera's current stream settings and update the GUI.
        /// </summary>
        public async Task<bool> ImportStreamSettings(StreamSettings settings)
        {
            // A null settings object returns false without contacting the camera.
            if (settings == null)
            {
                return false;
            }

            bool success = false;
            Window? parent = ResolveParentWindow(null);

            try
            {
                // Sends the imported settings as they are, without the bitrate validation or UI
                // copy that an apply performs.
                success = await App.ModelServices.ApplyStreamSettings(settings);
            }
            catch (FailedToCommunicateException ex)
            {
                // Each failure is shown and logged, then the method still goes on to re-fetch.
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.ConnectionError"), MessageBox.MessageBoxButtons.Ok);
                log.Error(ex.Message);
            }
            catch (DalsanixException ex)
            {
                await MessageBox.Show(parent, ex.Message, L("Common.MessageBoxTitle.CameraError"), MessageBox.MessageBoxButtons.Ok);
                log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                await MessageBox.Show(parent, ex.Message, "Generic Error", MessageBox.MessageBoxButtons.Ok);
                log.Error(ex.Message);
            }

            // Runs whether or not the apply succeeded, so the tab shows what the camera actually
            // holds. The status text says imported either way, and the return value reports only
            // the apply.
            await FetchStreamSettingsAsync();
            UpdateActionStatusText("ViewModel.StreamSettingsTabViewModel.Status.StreamSettingsImported");
            return success;
        }

        /// <summary>
        /// Every new StreamSettings, from a fetch or the constructor, moves the Stream 1 fps guard
        /// to its Data[0].
        /// </summary>
        partial void OnStreamSettingsChanged(StreamSettings value)
        {
            HookStream1FpsGuard(value);
        }

        /// <summary>
        /// Re-hook the Stream 1 item's PropertyChanged handler whenever a new StreamSettings
        /// arrives (boot Fetch, Refresh, Import). Captures a baseline non-60 fps for revert.
        /// </summary>
        private void HookStream1FpsGuard(StreamSettings? settings)
        {
            // Detaches from the previous item, so that a replaced snapshot no longer triggers
            // reverts.
            if (observedStream1Item != null)
            {
                observedStream1Item.PropertyChanged -= OnStream1PropertyChanged;
            }

            // With no data, the guard stays detached until the next snapshot.
            observedStream1Item = settings?.Data?.Length > 0 ? settings.Data[0] : null;

            if (observedStream1Item == null)
            {
                return;
            }

            // A snapshot at 60 fps keeps the earlier baseline, which may still be null.
            if (observedStream1Item.Fps != (int)StreamSettings.FpsInterval.Fps60)
            {
                lastNon60Stream1Fps = observedStream1Item.Fps;
            }

            observedStream1Item.PropertyChanged += OnStream1PropertyChanged;

            // Skipped while reading back camera-applied values via FetchActualStream1FpsAsync.
            if (!suppressStream1FpsTieBreak)
            {
                // Runs for boot and Refresh fetches; the tie-break may turn WDR off when the
                // snapshot already has 60 fps.
                EnforceTieBreakIfNeeded();
            }
        }

        /// <summary>
        /// Runs for every property change on Data[0]. It acts only on Fps: a non-60 value becomes
        /// the revert baseline, and 60 starts an asynchronous WDR check.
        /// </summary>
        private void OnStream1PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Set while fetched values are written back and while a revert is being written, so
            // neither counts as a user change.
            if (suppressStream1FpsGuard)
            {
                return;
            }

            if (e.PropertyName != nameof(StreamSettings.StreamSettingsItem.Fps))
            {
                return;
            }

            if (observedStream1Item == null)
            {
                return;
            }

            // Reads the item's value after the change, not the event arguments.
            int currentFps = observedStream1Item.Fps;
            if (currentFps != (int)StreamSettings.FpsInterval.Fps60)
            {
                // Legit non-60 change — save it as the new revert baseline.
                lastNon60Stream1Fps = currentFps;
                return;
            }

            // 60 was set — check WDR on the UI thread, then revert if needed.
            int revertFps = lastNon60Stream1Fps ?? 30;
            // The item is captured too; if a new snapshot arrives during the WDR check, the old
            // item is the one reverted.
            var revertItem = observedStream1Item;
            // Posted to the UI thread because the WDR check awaits a camera read and then shows a
            // dialog, which the event handler cannot wait for.
            Dispatcher.UIThread.Post(async () => {
                // Without a main view model the 60 fps value is kept.
                MainWindowViewModel? mainVm = App.WindowManager.MainView?.DataContext
                                            as MainWindowViewModel;
                if (mainVm == null)
                {
                    return;
                }

                // Prefer the live camera WDR read; fall back to cached UI state if the fetch fails.
                bool wdrOn = await mainVm.SensorSettingsTabVm.FetchActualWdrEnabledAsync()
                             ?? mainVm.SensorSettingsTabVm.WdrEnabled;
                // With WDR off, 60 fps is allowed and nothing is reverted.
                if (!wdrOn)
                {
                    return;
                }

                // The user is told about the conflict before the value changes back.
                await MessageBox.Show(
                    App.WindowManager.MainView,
                    L("ViewModel.StreamSettingsTabViewModel.Message.WdrFpsConflict"),
                    L("Common.MessageBoxTitle.SettingConflict"),
                    MessageBox.MessageBoxButtons.Ok);

                // The revert is written with the guard suppressed, so it neither re-enters this
                // handler nor is taken as a new change.
                try
                {
                    suppressStream1FpsGuard = true;
                    revertItem.Fps = revertFps;
                }
                finally
                {
                    suppressStream1FpsGuard = false;
                }
            });
        }

        /// <summary>
        /// Used when a snapshot arrives rather than when the user edits: if Stream 1 is at 60 fps
        /// while WDR is on in the UI, WDR gives way. This method itself sends nothing to the
        /// camera.
        /// </summary>
        private void EnforceTieBreakIfNeeded()
        {
            // Read from the StreamSettings property, which already holds the new snapshot when
            // this runs from OnStreamSettingsChanged.
            var streamData = StreamSettings?.Data;
            if (streamData == null || streamData.Length == 0)
            {
                return;
            }

            // Only 60 fps on Stream 1 conflicts with WDR.
            if (streamData[0].Fps != (int)StreamSettings.FpsInterval.Fps60)
            {
                return;
            }

            // Uses the cached WdrEnabled flag without a camera read; a missing view model or flag
            // skips the tie-break.
            MainWindowViewModel? mainVm = App.WindowManager.MainView?.DataContext as MainWindowViewModel;
            if (mainVm?.SensorSettingsTabVm?.WdrEnabled != true)
            {
                return;
            }

            // Tie-break: 60 fps wins, so WDR is turned off.
            mainVm.SensorSettingsTabVm.WdrEnabled = false;
            // The cached sensor settings object is updated too, so that a later sensor apply sends
            // WDR off.
            if (mainVm.SensorSettingsTabVm.CamSensorSettings?.ImageEnhancementSettings != null)
            {
                mainVm.SensorSettingsTabVm.CamSensorSettings.ImageEnhancementSettings.WideDynamicSwitch =
                    (int)SensorSettings.ImageEnhancementSettingsData.WideDynamicSwitchStatus.Off;
            }
        }

        /// <summary>
        /// Runs only when the codec actually changes, because the toolkit skips equal values.
        /// </summary>
        partial void OnEnc1SelectedItemChanged(int value)
        {
            UpdateStreamSettingsOnVEnc1Change();
        }

        /// <summary>
        /// A null selection leaves Data[0].VEncLevel unchanged.
        /// </summary>
        partial void OnEncLevel1SelectedItemChanged(int? value)
        {
            if (value.HasValue)
            {
                // Null-safe because this can run before any settings have been loaded.
                var item = StreamSettings?.Data?[0];
                if (item != null)
                {
                    item.VEncLevel = value.Value;
                }
            }
        }

        /// <summary>
        /// Runs only when the resolution string actually changes.
        /// </summary>
        partial void OnRes1SelectedItemChanged(string value)
        {
            UpdateStreamSettingsOnRes1Change();
        }

        /// BITRATE RANGES
        partial void OnMinBps1Changed(int value)
        {
            // Re-validates the current text against the new bound before refreshing the range
            // text.
            CheckBps1RangeValidationErrors();
            UpdateBps1RangeInfo();
        }

        partial void OnMaxBps1Changed(int value)
        {
            CheckBps1RangeValidationErrors();
            UpdateBps1RangeInfo();
        }

        partial void OnBps1Changed(string value)
        {
            // Validation runs on each edit of the text, so the error shows while typing.
            CheckBps1RangeValidationErrors();
        }

        partial void OnEnc2SelectedItemChanged(int value)
        {
            // Stream 2 codec change; refills Stream 2 lists and bounds.
            UpdateStreamSettingsOnVEnc2Change();
        }

        partial void OnEncLevel2SelectedItemChanged(int? value)
        {
            // A null selection leaves Data[1].VEncLevel unchanged.
            if (value.HasValue)
            {
                var item = StreamSettings?.Data?[1];
                if (item != null)
                {
                    item.VEncLevel = value.Value;
                }
            }
        }

        partial void OnRes2SelectedItemChanged(string value)
        {
            // Stream 2 resolution change; reloads the Stream 2 bitrate bounds.
            UpdateStreamSettingsOnRes2Change();
        }
        partial void OnMinBps2Changed(int value)
        {
            // Re-validates Bps2 against the new lower bound and refreshes its range text.
            CheckBps2RangeValidationErrors();
            UpdateBps2RangeInfo();
        }

        partial void OnMaxBps2Changed(int value)
        {
            CheckBps2RangeValidationErrors();
            UpdateBps2RangeInfo();
        }

        partial void OnBps2Changed(string value)
        {
            CheckBps2RangeValidationErrors();
        }

        partial void OnEnc3SelectedItemChanged(int value)
        {
            // Stream 3 codec change; refills Stream 3 lists and bounds.
            UpdateStreamSettingsOnVEnc3Change();
        }

        partial void OnEncLevel3SelectedItemChanged(int? value)
        {
            // A null selection leaves Data[2].VEncLevel unchanged.
            if (value.HasValue)
            {
                var item = StreamSettings?.Data?[2];
                if (item != null)
                {
                    item.VEncLevel = value.Value;
                }
            }
        }

        partial void OnRes3SelectedItemChanged(string value)
        {
            // Stream 3 resolution change; reloads the Stream 3 bitrate bounds.
            UpdateStreamSettingsOnRes3Change();
        }
        partial void OnMinBps3Changed(int value)
        {
            // Re-validates Bps3 against the new lower bound and refreshes its range text.
            CheckBps3RangeValidationErrors();
            UpdateBps3RangeInfo();
        }

        partial void OnMaxBps3Changed(int value)
        {
            CheckBps3RangeValidationErrors();
            UpdateBps3RangeInfo();
        }

        partial void OnBps3Changed(string value)
        {
            CheckBps3RangeValidationErrors();
        }

        /// <summary>
        /// Sets IsBps1InRange and a localized message for the Bps1 text. Checks run in order:
        /// empty, not a whole number, then the inclusive range, and the first failure wins.
        /// </summary>
        private void CheckBps1RangeValidationErrors()
        {
            // An empty text gets the required message rather than a parse error.
            if (string.IsNullOrEmpty(Bps1))
            {
                IsBps1InRange = false;
                Bps1ErrorMsg = L("ViewModel.StreamSettingsTabViewModel.Tooltip.BpsRequired");
                return;
            }

            // int.TryParse rejects decimals and values beyond the int range.
            if (!int.TryParse(Bps1, out int bitrate))
            {
                IsBps1InRange = false;
                Bps1ErrorMsg = L("ViewModel.StreamSettingsTabViewModel.Tooltip.BpsNumeric");
                return;
            }

            // Inclusive on both ends. Example: with bounds 512 and 8192, "8192" passes and "8193"
            // fails.
            IsBps1InRange = bitrate >= MinBps1 && bitrate <= MaxBps1;
            Bps1ErrorMsg = IsBps1InRange
                ? string.Empty
                : L("ViewModel.StreamSettingsTabViewModel.Tooltip.BpsOutOfRange");
        }

        private void UpdateBps1RangeInfo()
        {
            // The localized format receives MinBps1 and MaxBps1 as its two arguments.
            Bps1RangeInfo = string.Format(L("View.StreamSettingsTab.RangeFormat"), MinBps1, MaxBps1);
        }

        /// <summary>
        /// Stream 2 version of the Bps1 check, with the same order of checks and the same messages.
        /// </summary>
        private void CheckBps2RangeValidationErrors()
        {
            if (string.IsNullOrEmpty(Bps2))
            {
                IsBps2InRange = false;
                Bps2ErrorMsg = L("ViewModel.StreamSettingsTabViewModel.Tooltip.BpsRequired");
                return;
            }

            if (!int.TryParse(Bps2, out int bitrate))
            {
                IsBps2InRange = false;
                Bps2ErrorMsg = L("ViewModel.StreamSettingsTabViewModel.Tooltip.BpsNumeric");
                return;
            }

            IsBps2InRange = bitrate >= MinBps2 && bitrate <= MaxBps2;
            Bps2ErrorMsg = IsBps2InRange
                ? string.Empty
                : L("ViewModel.StreamSettingsTabViewModel.Tooltip.BpsOutOfRange");
        }

        private void UpdateBps2RangeInfo()
        {
            Bps2RangeInfo = string.Format(L("View.StreamSettingsTab.RangeFormat"), MinBps2, MaxBps2);
        }

        /// <summary>
        /// Stream 3 version of the Bps1 check, with the same order of checks and the same messages.
        /// </summary>
        private void CheckBps3RangeValidationErrors()
        {
            if (string.IsNullOrEmpty(Bps3))
            {
                IsBps3InRange = false;
                Bps3ErrorMsg = L("ViewModel.StreamSettingsTabViewModel.Tooltip.BpsRequired");
                return;
            }

            if (!int.TryParse(Bps3, out int bitrate))
            {
                IsBps3InRange = false;
                Bps3ErrorMsg = L("ViewModel.StreamSettingsTabViewModel.Tooltip.BpsNumeric");
                return;
            }

            IsBps3InRange = bitrate >= MinBps3 && bitrate <= MaxBps3;
            Bps3ErrorMsg = IsBps3InRange
                ? string.Empty
                : L("ViewModel.StreamSettingsTabViewModel.Tooltip.BpsOutOfRange");
        }

        private void UpdateBps3RangeInfo()
        {
            Bps3RangeInfo = string.Format(L("View.StreamSettingsTab.RangeFormat"), MinBps3, MaxBps3);
        }

        /// <summary>
        /// Re-creates the localized texts when the culture changes. An empty or null property name
        /// means that all properties changed.
        /// </summary>
        private void OnLocalizationChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LocalizationManager.CurrentCulture) ||
                string.IsNullOrEmpty(e.PropertyName))
            {
                // Range texts are always re-formatted in the new language.
                UpdateBps1RangeInfo();
                UpdateBps2RangeInfo();
                UpdateBps3RangeInfo();

                // Checks run again only where a message is showing, so the message switches
                // language while valid fields stay unchanged.
                if (!string.IsNullOrEmpty(Bps1ErrorMsg))
                {
                    CheckBps1RangeValidationErrors();
                }

                if (!string.IsNullOrEmpty(Bps2ErrorMsg))
                {
                    CheckBps2RangeValidationErrors();
                }

                if (!string.IsNullOrEmpty(Bps3ErrorMsg))
                {
                    CheckBps3RangeValidationErrors();
                }
            }
        }

        /// <summary>
        /// UpdateStreamSettingVariables() is used to update the corresponding config variables
        /// according to the UI.
        /// This is called before sending an API call to the camera. Only to be used onm Push
        /// </summary>
        private void UpdateStreamSettingVariables()
        {
            // Copies the UI choices for codec, resolution, bit type and bitrate into
            // StreamSettings.Data before an apply. Fps, I-frame interval and level are not set
            // here, because the codec and level handlers write them straight into Data.
            int videoStandard = ((MainWindowViewModel)App.WindowManager.MainView.DataContext)
                                 .DeviceSettingsTabVm.CvbsSettings.VideoSystem;

            // main stream
            StreamSettings.Data[0].VEnc = Enc1SelectedItem;

            // Maps the resolution string back to pixel sizes; an unmatched string keeps the
            // existing width and height.
            if (Res1SelectedItem == Constants.RES1080P)
            {
                StreamSettings.Data[0].Width = 1920;
                StreamSettings.Data[0].Height = 1080;
            }
            else if (Res1SelectedItem == Constants.RES720P)
            {
                StreamSettings.Data[0].Width = 1280;
                StreamSettings.Data[0].Height = 720;
            }

            StreamSettings.Data[0].BitType = BitType1SelectedItem;

            // An unparsable text keeps the old Bps. PushStreamSettingsAsync validates first, so
            // this happens only when the method is called without that check.
            if (int.TryParse(Bps1, out int bps))
            {
                StreamSettings.Data[0].Bps = bps;
            }

            // second stream
            StreamSettings.Data[1].VEnc = Enc2SelectedItem;

            // D1 and CIF heights depend on the CVBS standard: NTSC gives 480 and 240, any other
            // standard 576 and 288.
            if (Res2SelectedItem == Constants.RESD1)
            {
                if (videoStandard == (int)VideoSystemEnum.NTSC)
                {
                    StreamSettings.Data[1].Width = 704;
                    StreamSettings.Data[1].Height = 480;
                }
                else
                {
                    StreamSettings.Data[1].Width = 704;
                    StreamSettings.Data[1].Height = 576;
                }
            }
            else if (Res2SelectedItem == Constants.RESVGA)
            {
                StreamSettings.Data[1].Width = 640;
                StreamSettings.Data[1].Height = 480;
            }
            else if (Res2SelectedItem == Constants.RESNHD)
            {
                StreamSettings.Data[1].Width = 640;
                StreamSettings.Data[1].Height = 360;
            }
            else if (Res2SelectedItem == Constants.RESCIF)
            {
                if (videoStandard == (int)VideoSystemEnum.NTSC)
                {
                    StreamSettings.Data[1].Width = 352;
                    StreamSettings.Data[1].Height = 240;
                }
                else
                {
                    StreamSettings.Data[1].Width = 352;
                    StreamSettings.Data[1].Height = 288;
                }
            }
            else if (Res2SelectedItem == Constants.RESQVGA)
            {
                StreamSettings.Data[1].Width = 320;
                StreamSettings.Data[1].Height = 240;
            }

            // Bit type and bitrate for Stream 2 follow the same rules as Stream 1.
            StreamSettings.Data[1].BitType = BitType2SelectedItem;

            if (int.TryParse(Bps2, out int bps2))
            {
                StreamSettings.Data[1].Bps = bps2;
            }

            // third stream
            StreamSettings.Data[2].VEnc = Enc3SelectedItem;

            // Stream 3 uses the same size mapping as Stream 2 for VGA, CIF and QVGA.
            if (Res3SelectedItem == Constants.RESVGA)
            {
                StreamSettings.Data[2].Width = 640;
                StreamSettings.Data[2].Height = 480;
            }
            else if (Res3SelectedItem == Constants.RESCIF)
            {
                if (videoStandard == (int)VideoSystemEnum.NTSC)
                {
                    StreamSettings.Data[2].Width = 352;
                    StreamSettings.Data[2].Height = 240;
                }
                else
                {
                    StreamSettings.Data[2].Width = 352;
                    StreamSettings.Data[2].Height = 288;
                }
            }
            else if (Res3SelectedItem == Constants.RESQVGA)
            {
                StreamSettings.Data[2].Width = 320;
                StreamSettings.Data[2].Height = 240;
            }

            StreamSettings.Data[2].BitType = BitType3SelectedItem;

            // As for the other streams, Bps changes only when the text parses.
            if (int.TryParse(Bps3, out int bps3))
            {
                StreamSettings.Data[2].Bps = bps3;
            }
        }
    }
}
