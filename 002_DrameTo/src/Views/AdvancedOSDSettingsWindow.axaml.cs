using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using DrameTo.ViewModels;
using CommunityToolkit.Mvvm.Input;

namespace DrameTo.Views
{
    public partial class AdvancedOSDSettingsWindow : Window
    {
        /// <summary>
        /// Has no code-behind logic; the XAML binds via ReflectionBinding to whatever DataContext
        /// the opener assigns.
        /// </summary>
        public AdvancedOSDSettingsWindow()
        {
            // The converters are registered before the markup loads, so the item templates find them.
            RegisterOsdConverterResources();
            // Loads the XAML markup at runtime; named controls like the checkboxes only exist
            // after this call.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
