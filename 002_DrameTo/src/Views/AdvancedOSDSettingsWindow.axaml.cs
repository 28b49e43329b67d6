using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using System.Linq;
using DrameTo.ViewModels;
using CommunityToolkit.Mvvm.Input;

namespace DrameTo.Views
{
    public partial class AdvancedOSDSettingsWindow : Window
    {
        /// <summary>
        /// The XAML binds via ReflectionBinding to whatever DataContext the opener assigns.
        /// </summary>
        public AdvancedOSDSettingsWindow()
        {
            // The converters are registered before the markup loads, so the item templates find them.
            RegisterOsdConverterResources();
            // Loads the XAML markup at runtime; named controls like the checkboxes only exist
            // after this call.
            AvaloniaXamlLoader.Load(this);

            // Every combo box shows its values as localized labels: the size ones (class Size) 16/32/64,
            // the alignment ones (class align) 0/1, the global one the transparency levels.
            foreach (var combo in this.GetLogicalDescendants().OfType<ComboBox>())
            {
                combo.ItemTemplate = combo.Classes.Contains("Size") ? CreateFontSizeItemTemplate()
                    : combo.Classes.Contains("align") ? CreateFontAlignmentItemTemplate()
                    : CreateFontTransparencyItemTemplate();
            }
        }
    }
}
