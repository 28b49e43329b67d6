/*
 * Turns a list of numeric transparency codes into localized display labels for a list control, and
 * a list of those labels back into codes, using a fixed table of four codes: 0, 16, 32 and 48.
 * Both Convert and ConvertBack walk the collection in order and build a new ObservableCollection.
 * Entries therefore keep their order and duplicates stay, while any code or label outside the
 * table is dropped rather than mapped.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Data;
using Avalonia.Data.Converters;


namespace DrameTo.Converters
{
    public class OSDFontTransparencyItemsConverter : IValueConverter
    {
        public static OSDFontTransparencyItemsConverter Instance { get; } = new OSDFontTransparencyItemsConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // The cast throws InvalidCastException if the bound value is any other collection
            // type. A null entry matches none of the comparisons below and is skipped.
            var intItems = (ObservableCollection<int?>)value; 
            var newItems = new ObservableCollection<string>();

            foreach (var item in intItems)
            {
                // Example: the list {0, 48, 7} becomes two labels, the TRANSPARENT and OPAQUE
                // texts. The 7 has no branch and adds nothing.
                if (item == 0)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.TRANSPARENT"));
                }
                else if (item == 16)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.TRANSLUCENT"));
                }
                else if (item == 32)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.SUB_TRANSLUCENT"));
                }
                else if (item == 48)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.OPAQUE"));
                }
            }

            return newItems;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            var stringItems = (ObservableCollection<string>)value;
            var newItems = new ObservableCollection<int?>();

            foreach (var item in stringItems)
            {
                // Matching is by exact string equality with the text L returns for each key. A
                // label maps back only if it equals that text at the time of the call.
                if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.TRANSPARENT"))
                {
                    newItems.Add(0);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.TRANSLUCENT"))
                {
                    newItems.Add(16);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.SUB_TRANSLUCENT"))
                {
                    newItems.Add(32);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.OPAQUE"))
                {
                    newItems.Add(48);
                }
            }

            return newItems;
        }
    }
}
