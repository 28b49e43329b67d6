/*
 * Avalonia window whose constructor only loads its markup-defined controls.
 */
using System.Diagnostics.CodeAnalysis;

namespace DrameTo.Views;

public partial class IpFilterRuleWindow : Avalonia.Controls.Window
{
    public IpFilterRuleWindow()
    {
        // Loads the markup layout; skipping it leaves the window empty.
        InitializeComponent();
    }
}
