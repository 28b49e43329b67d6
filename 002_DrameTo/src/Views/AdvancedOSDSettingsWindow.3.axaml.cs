using System;
using System.Reactive;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using DrameTo.Localization;

namespace DrameTo.Views
{
    public partial class AdvancedOSDSettingsWindow : Window
    {
        /// <summary>
        /// The key must match the name of a converter resource that this window can find.
        /// </summary>
        private IDataTemplate CreateFontSizeItemTemplate() => CreateLocalizedItemTemplate("OSDFontSizeConverter");

        private IDataTemplate CreateFontAlignmentItemTemplate() => CreateLocalizedItemTemplate("OSDFontAlignmentConverter");

        private IDataTemplate CreateFontTransparencyItemTemplate() => CreateLocalizedItemTemplate("OSDFontTransparencyConverter");

        // Shows an item as text produced by the given converter; the culture binding refreshes it on language change.
        private IDataTemplate CreateLocalizedItemTemplate(string converterKey)
        {
            // Each item built from this template gets its own TextBlock and its own converter
            // lookup.
            return new FuncDataTemplate<object>((item, scope) =>
            {
                var textBlock = new TextBlock();
                // The empty binding passes the item itself, and the culture binding adds a second
                // value, so the converter runs again whenever CurrentCulture changes. If
                // converterKey names no multi-value converter resource, the lookup yields null.
                var multiBinding = new MultiBinding
                {
                    Converter = this.FindResource(converterKey) as IMultiValueConverter,
                    Bindings =
                    {
                        new Binding(),
                        new Binding("CurrentCulture") { Source = LocalizationManager.Instance }
                    }
                };
                textBlock.Bind(TextBlock.TextProperty, multiBinding);
                return textBlock;
            });
        }
    }
}
