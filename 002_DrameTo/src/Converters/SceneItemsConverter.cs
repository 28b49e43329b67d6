/*
 * Translates a list of scene codes, 0 for indoor and 1 for outdoor, into localized labels for a
 * list control, and a list of those labels back into codes. Both directions build a fresh
 * ObservableCollection in source order. Entries that match neither value, including null codes,
 * are left out.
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
    public class SceneItemsConverter : IValueConverter
    {
        public static SceneItemsConverter Instance { get; } = new SceneItemsConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // Throws InvalidCastException when the bound value is not an ObservableCollection of
            // nullable ints. Example: {1, 0, 1} gives the labels OUTDOOR, INDOOR, OUTDOOR.
            var intItems = (ObservableCollection<int?>)value;
            var newItems = new ObservableCollection<string>();

            foreach (var item in intItems)
            {
                if (item == 0)
                {
                    newItems.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.INDOOR"));
                }
                else if (item == 1)
                {
                    newItems.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.OUTDOOR"));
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
                // A label maps back only when it equals the text L returns for the INDOOR or
                // OUTDOOR key. Any other string adds nothing.
                if (item == ConverterLocalization.L("Converter.SensorSettingsConverters.INDOOR"))
                {
                    newItems.Add(0);
                }
                else if (item == ConverterLocalization.L("Converter.SensorSettingsConverters.OUTDOOR"))
                {
                    newItems.Add(1);
                }
            }

            return newItems;
        }
    }
}
