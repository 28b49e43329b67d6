/*
 * Code-behind for a device settings view. The constructor finds the named controls, limits three
 * port text boxes to integer text, and manages an OSD preview with draggable overlays.
 * UpdateOsdPreview ties the preview to the DeviceSettingsTabViewModel that is the DataContext
 * while the view is attached. It subscribes to that model's property changes and shows its preview
 * control only while the toggle is on. PlaceOverlays moves the date, indicator and six custom
 * overlays to positions from the model's OSD settings whenever the preview panel resizes. The
 * public Move and Get methods let other code position the overlays and read their positions and
 * sizes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.VisualTree;
using DrameTo.Controls;
using DrameTo.ViewModels;
using System;
using System.Collections.Generic;

namespace DrameTo.Views
{
    public partial class DeviceSettingsTab : UserControl
    {
        private TextBox controlPortTextbox;
        private TextBox httpPortTextbox;
        private TextBox rtspPortTextbox;

        private TabControl deviceSettingsTabControl;
        private TabItem osdTab;

        private ContentControl osdPreviewContentControl;
        private DraggableBorder dateOverlay;
        private DraggableBorder liveViewIndicator;

        private DeviceSettingsTabViewModel? previewVm; // the view model whose preview is shown

        /// <summary>
        /// Last accepted text of each port box. It starts empty, and entering non-integer text
        /// reverts the box to this value.
        /// </summary>
        private string oldTextControlPort = string.Empty;
        private string oldTextHttpPort = string.Empty;
        private string oldTextRtspPort = string.Empty;

        /// <summary>
        /// Six placeholders, which the constructor replaces with the overlays found by name. The
        /// list count sets how many CustomOverlayN names are looked up, and PlaceOverlays maps
        /// canvases 1 and 3 to 7 onto indexes 0 to 5.
        /// </summary>
        private List<DraggableBorder> customOsdOverlayList = new()
        {
            new DraggableBorder(),
            new DraggableBorder(),
            new DraggableBorder(),
            new DraggableBorder(),
            new DraggableBorder(),
            new DraggableBorder()
        };

        public DeviceSettingsTab()
        {
            // Must run before any Find call, because the named controls exist only once the XAML
            // is loaded. Each name that is not found throws InvalidOperationException.
            InitializeComponent();

            controlPortTextbox = this.Find<TextBox>("ControlPortTextbox") ?? throw new InvalidOperationException("ControlPortTextbox not found.");
            controlPortTextbox.PropertyChanged += ControlPortTextbox_PropertyChanged;

            httpPortTextbox = this.Find<TextBox>("HttpPortTextbox") ?? throw new InvalidOperationException("HttpPortTextbox not found.");
            httpPortTextbox.PropertyChanged += HttpPortTextbox_PropertyChanged;

            rtspPortTextbox = this.Find<TextBox>("RtspPortTextbox") ?? throw new InvalidOperationException("RtspPortTextbox not found.");
            rtspPortTextbox.PropertyChanged += RtspPortTextbox_PropertyChanged;

            deviceSettingsTabControl = this.Find<TabControl>("DeviceSettingsTabControl") ?? throw new InvalidOperationException("DeviceSettingsTabControl not found.");

            osdTab = this.Find<TabItem>("OSDTab") ?? throw new InvalidOperationException("OSDTab not found.");

            osdPreviewContentControl = this.Find<ContentControl>("OSDPreviewContentControl") ?? throw new InvalidOperationException("OSDPreviewContentControl not found.");

            dateOverlay = this.Find<DraggableBorder>("DateOverlay") ?? throw new InvalidOperationException("DateOverlay not found.");

            liveViewIndicator = this.Find<DraggableBorder>("LiveTickerOverlay") ?? throw new InvalidOperationException("LiveTickerOverlay not found.");
            for (int i = 0; i < customOsdOverlayList.Count; i++)
            {
                // Names are 1-based: index 0 gets CustomOverlay1 and index 5 gets CustomOverlay6.
                string name = $"CustomOverlay{i + 1}";
                customOsdOverlayList[i] = this.Find<DraggableBorder>(name) ?? throw new InvalidOperationException(name + " not found.");
            }

            // The live video is a native window drawn over everything in its area, the overlays
            // too, so the preview is on the page only while the live preview toggle is on (the
            // overlays are moved with it off). Leaving the page releases it for the next page.
            AttachedToVisualTree += (s, e) => UpdateOsdPreview();
            // A new DataContext moves the subscription to the new model and refreshes the preview
            // content.
            DataContextChanged += (s, e) => UpdateOsdPreview();
            DetachedFromVisualTree += (s, e) => UpdateOsdPreview();

            // A fetch while the OSD preview is not laid out cannot place the overlays (the preview
            // has no size yet), so they are placed from the fetched settings once it has one.
            var osdPreviewPanel = this.Find<Panel>("OSDPreviewPanel") ?? throw new InvalidOperationException("OSDPreviewPanel not found.");
            osdPreviewPanel.SizeChanged += (s, e) => PlaceOverlays();
        }

        private void UpdateOsdPreview()
        {
            // While detached, the model is treated as null even if a DataContext is set. This
            // unsubscribes from the model and clears the preview.
            var vm = this.IsAttachedToVisualTree() ? DataContext as DeviceSettingsTabViewModel : null;

            // Handlers are swapped only when the model changes. The old model then stops driving
            // this view, and the handler is never added twice to the same model.
            if (previewVm != vm)
            {
                if (previewVm != null)
                    previewVm.PropertyChanged -= PreviewVm_PropertyChanged;
                if (vm != null)
                    vm.PropertyChanged += PreviewVm_PropertyChanged;
                previewVm = vm;
            }

            // Content is set only when IsOsdPreviewEnabled is true. A null model or a false toggle
            // leaves the preview empty.
            osdPreviewContentControl.Content = vm?.IsOsdPreviewEnabled == true ? vm.OsdPreviewContentControl : null;
        }

        private void PreviewVm_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored.
            if (e.PropertyName is nameof(DeviceSettingsTabViewModel.IsOsdPreviewEnabled) or nameof(DeviceSettingsTabViewModel.OsdPreviewContentControl))
                UpdateOsdPreview();
        }

        /// <summary>
        /// Moves every overlay to the position the camera's OSD settings hold (percent of the frame).
        /// Canvas 0 is the date and time, 2 the indicator, 1 and 3 to 7 the custom texts 1 to 6.
        /// </summary>
        private void PlaceOverlays()
        {
            // Null when the DataContext is another type or there are no OSD settings. In that case
            // the loop below moves nothing.
            var canvases = (DataContext as DeviceSettingsTabViewModel)?.OSDSettings?.OsdUserParam.CanvasProperList;

            // At most eight canvases are used. A shorter list moves only as many overlays as it
            // has canvases.
            for (int i = 0; canvases != null && i < canvases.Count && i < 8; i++)
            {
                // For example, i = 1 picks custom overlay 0, i = 3 picks 1, and i = 7 picks 5.
                var border = i == 0 ? dateOverlay : i == 2 ? liveViewIndicator : customOsdOverlayList[i == 1 ? 0 : i - 2];
                border.Move(canvases[i].AreaParam.TopX, canvases[i].AreaParam.TopY);
            }
        }

        public void MoveDateTimeOverlay(double x, double y)
        {
            if (dateOverlay == null)
            {
                return;
            }

            dateOverlay.Move(x, y);
        }

        /// <summary>
        /// Returns whatever the overlay reports as its raw position, with no conversion here.
        /// </summary>
        public Tuple<double, double> GetDateTimeOverlayRawPosition()
        {
            return dateOverlay.GetRawPosition();
        }

        public void MoveLiveViewIndicator(double x, double y)
        {
            if (liveViewIndicator == null)
            {
                return;
            }

            liveViewIndicator.Move(x, y);
        }

        public Tuple<double, double> GetLiveViewIndicatorRawPosition()
        {
            return liveViewIndicator.GetRawPosition();
        }

        /// <summary>
        /// The index must be 0 to 5. Any other value makes the list indexer throw before the null
        /// check runs.
        /// </summary>
        public void MoveCustomOverlay(int index, double x, double y)
        {
            if (customOsdOverlayList[index] == null)
            {
                return;
            }

            customOsdOverlayList[index].Move(x, y);
        }

        public Tuple<double, double> GetCustomOverlayRawPosition(int index)
        {
            return customOsdOverlayList[index].GetRawPosition();
        }

        /// <summary>
        /// DesiredSize comes from the overlay's last measure pass, so it reflects layout rather
        /// than any stored setting.
        /// </summary>
        public Size GetCustomOverlayBorderSize(int index)
        {
            return customOsdOverlayList[index].DesiredSize;
        }

        /// <summary>
        /// Runs on every property change of the box, not only on Text changes. Unchanged or empty
        /// text returns early, so the box can be cleared without losing the stored value. Writing
        /// the old text back raises this event again, and that call returns at the first check. For
        /// example, with "80" accepted, typing "80a" reverts to "80". int.TryParse also accepts a
        /// sign, so "-5" is kept.
        /// </summary>
        private void ControlPortTextbox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (controlPortTextbox.Text == oldTextControlPort || string.IsNullOrEmpty(controlPortTextbox.Text))
            {
                return;
            }

            if (int.TryParse(controlPortTextbox.Text, out _))
            {
                oldTextControlPort = controlPortTextbox.Text;
            }
            else
            {
                controlPortTextbox.Text = oldTextControlPort;
            }
        }
        /// <summary>
        /// Same rule as the control port, applied to the HTTP port box.
        /// </summary>
        private void HttpPortTextbox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (httpPortTextbox.Text == oldTextHttpPort || string.IsNullOrEmpty(httpPortTextbox.Text))
            {
                return;
            }

            if (int.TryParse(httpPortTextbox.Text, out _))
            {
                oldTextHttpPort = httpPortTextbox.Text;
            }
            else
            {
                httpPortTextbox.Text = oldTextHttpPort;
            }
        }

        /// <summary>
        /// Same rule as the control port, applied to the RTSP port box.
        /// </summary>
        private void RtspPortTextbox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (rtspPortTextbox.Text == oldTextRtspPort || string.IsNullOrEmpty(rtspPortTextbox.Text))
            {
                return;
            }

            if (int.TryParse(rtspPortTextbox.Text, out _))
            {
                oldTextRtspPort = rtspPortTextbox.Text;
            }
            else
            {
                rtspPortTextbox.Text = oldTextRtspPort;
            }
        }
    }
}
