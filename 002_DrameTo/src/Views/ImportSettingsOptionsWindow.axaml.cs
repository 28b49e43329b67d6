/*
 * Avalonia window with no logic of its own; its content comes from paired XAML.
 */
using Avalonia.Controls;

namespace DrameTo.Views;

public partial class ImportSettingsOptionsWindow : Window
{
	public ImportSettingsOptionsWindow()
	{
		// Loads that XAML layout; without this call the window shows nothing.
		InitializeComponent();
	}
}
