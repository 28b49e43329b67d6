using Avalonia.Controls;
using DrameTo.ViewModels;

namespace DrameTo.Views;

public partial class OSDPreview : UserControl
{
    /// <summary>
    /// The device settings tab gives it a LiveViewWindowViewModel; the stream starts once the
    /// video host is on screen (it makes its native window as it attaches, which can be a layout
    /// pass after the preview) and stops when the preview leaves the screen or loses its view
    /// model (StopOSDPreview clears the DataContext).
    /// </summary>
    public OSDPreview()
    {
        InitializeComponent();

        VideoHost.AttachedToVisualTree += (s, e) => (DataContext as LiveViewWindowViewModel)?.OnLiveViewOpened();
        DetachedFromVisualTree += (s, e) => VideoHost.KillCamera();
        DataContextChanged += (s, e) =>
        {
            if (DataContext == null)
                VideoHost.KillCamera();
        };
    }
}
