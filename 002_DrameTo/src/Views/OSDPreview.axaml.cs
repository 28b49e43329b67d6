using Avalonia.Controls;
using DrameTo.ViewModels;

namespace DrameTo.Views;

public partial class OSDPreview : UserControl
{
    /// <summary>
    /// The device settings tab gives it a LiveViewWindowViewModel; the stream starts once the
    /// preview is on screen and stops when it leaves the screen or loses its view model
    /// (StopOSDPreview clears the DataContext).
    /// </summary>
    public OSDPreview()
    {
        InitializeComponent();

        AttachedToVisualTree += (s, e) => (DataContext as LiveViewWindowViewModel)?.OnLiveViewOpened();
        DetachedFromVisualTree += (s, e) => VideoHost.KillCamera();
        DataContextChanged += (s, e) =>
        {
            if (DataContext == null)
                VideoHost.KillCamera();
        };
    }
}
