using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using DrameTo.Converters;
using DrameTo.Localization;

namespace DrameTo.Views
{
    public partial class StreamSettingsTab : UserControl
    {
        /// <summary>
        /// One key per item template, in order; a key may repeat, and each entry yields its own
        /// template, so eight templates come out of three converters.
        /// </summary>
        private static readonly string[] ItemTemplateConverterKeys =
        {
            "EncTypeToNameConverter",
            "EncLevelTypeToNameConverter",
            "BitTypeToNameConverter",
            "EncTypeToNameConverter",
            "EncLevelTypeToNameConverter",
            "BitTypeToNameConverter",
            "EncTypeToNameConverter",
            "EncLevelTypeToNameConverter",
        };

        /// <summary>
        /// Must run before CreateItemTemplates builds any text, since each TextBlock looks its
        /// converter up by these keys.
        /// </summary>
        private void AddConverterResources()
        {
            Resources["EncTypeToNameConverter"] = new EncTypeToNameConverter();
            Resources["EncLevelTypeToNameConverter"] = new EncLevelTypeToNameConverter();
            Resources["BitTypeToNameConverter"] = new BitTypeToNameConverter();
        }

        private List<IDataTemplate> CreateItemTemplates()
        {
            var templates = new List<IDataTemplate>();
            foreach (var converterKey in ItemTemplateConverterKeys)
            {
                templates.Add(CreateLocalizedNameTemplate(converterKey));
            }
            return templates;
        }

        private IDataTemplate CreateLocalizedNameTemplate(string converterKey)
        {
            return new FuncDataTemplate<object>((item, scope) => CreateLocalizedNameText(converterKey));
        }

        private TextBlock CreateLocalizedNameText(string converterKey)
        {
            var textBlock = new TextBlock();
            var binding = new MultiBinding
            {
                Converter = (IMultiValueConverter)this.FindResource(converterKey)
            };
            // The first binding passes the item itself; binding CurrentCulture as well makes the
            // converter run again whenever the language changes, refreshing the shown name.
            binding.Bindings.Add(new Binding());
            binding.Bindings.Add(new Binding("CurrentCulture")
            {
                Source = LocalizationManager.Instance
            });
            textBlock.Bind(TextBlock.TextProperty, binding);
            return textBlock;
        }
    }
}
