/*
 * Avalonia user control whose constructor loads its layout from XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace DrameTo.Views;

public partial class DeviceInfoTab : UserControl
{
    public DeviceInfoTab()
    {
        // Must run first so the markup-declared child controls exist.
        InitializeComponent();
    }
}
