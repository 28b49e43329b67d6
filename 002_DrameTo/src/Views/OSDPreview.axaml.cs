using Avalonia.Controls;
using DrameTo.ViewModels;

namespace DrameTo.Views;

public partial class OSDPreview : UserControl
{
    /// <summary>
    /// The device settings tab gives it a LiveViewWindowViewModel; the stream starts once the
    /// preview is on screen.
    /// </summary>
    public OSDPreview()
    {
        InitializeComponent();

        AttachedToVisualTree += (s, e) => (DataContext as LiveViewWindowViewModel)?.OnLiveViewOpened();
    }
}
