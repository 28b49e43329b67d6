/*
 * Builds item templates whose text comes from a converter resource that receives both the item and
 * the current culture, so names can follow language changes.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using DrameTo.Localization;

namespace DrameTo.Views
{
    public partial class StreamSettingsTab : UserControl
    {
        private IDataTemplate CreateLocalizedNameTemplate(string converterKey)
        {
            // The item argument is unused because the empty binding in the text block reads the
            // item from its data context.
            return new FuncDataTemplate<object>((item, scope) => CreateLocalizedNameText(converterKey));
        }

        private TextBlock CreateLocalizedNameText(string converterKey)
        {
            var textBlock = new TextBlock();
            var binding = new MultiBinding
            {
                Converter = (IMultiValueConverter)this.FindResource(converterKey)
            };
            binding.Bindings.Add(new Binding());
            // Binding the shared manager's culture re-runs the converter when that property
            // reports a change.
            binding.Bindings.Add(new Binding("CurrentCulture")
            {
                Source = LocalizationManager.Instance
            });
            textBlock.Bind(TextBlock.TextProperty, binding);
            return textBlock;
        }
    }
}
