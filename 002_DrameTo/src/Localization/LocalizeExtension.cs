using Avalonia.Data;
using Avalonia.Markup.Xaml;
using System;

namespace DrameTo.Localization
{
    /// <summary>
    /// Markup extension that binds to a localized string.
    /// Usage: Text="{loc:Localize GREETING}"
    /// Requires LocalizationManager.Instance to expose a string indexer this[string key].
    /// </summary>
    public class LocalizeExtension : MarkupExtension
    {
        /// <summary>Resource dictionary key (e.g. "GREETING")</summary>
        public string Key { get; set; } = string.Empty;

        public LocalizeExtension() { }

        public LocalizeExtension(string key) => Key = key;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrWhiteSpace(Key))
            {
                return string.Empty;
            }

            // One-way binding to the indexer, so the text follows LocalizationManager when the
            // language changes at runtime.
            var binding = new Binding
            {
                Source = LocalizationManager.Instance,
                Path = $"[{Key}]"
            };
            binding.Mode = BindingMode.OneWay;
            return binding;
        }
    }
}
