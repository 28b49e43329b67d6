/*
 * Defines a window whose constructor only loads its controls from the paired Avalonia markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Styling;
using DrameTo.Localization;

namespace DrameTo.Views;

public partial class ModifyPortMappingItemWindow : Window
{
    public ModifyPortMappingItemWindow()
    {
        // Builds the controls declared in the markup, so named controls exist only after this
        // call.
        InitializeComponent();
    }
}
