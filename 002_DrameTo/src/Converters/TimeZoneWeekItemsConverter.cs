/*
 * Turns a list of week numbers, 1 through 5, into a list of localized first-to-fifth week labels
 * for a list control, and a list of those labels back into numbers. Each direction walks the input
 * in order into a new ObservableCollection, keeping order and duplicates and leaving the source
 * collection as it was. Null entries, numbers outside 1 to 5 and labels that match no key are
 * dropped, so the output can be shorter than the input.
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
    public class TimeZoneWeekItemsConverter : IValueConverter
    {
        public static TimeZoneWeekItemsConverter Instance { get; } = new TimeZoneWeekItemsConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // Throws InvalidCastException when the value is not an ObservableCollection of
            // nullable ints.
            var intItems = (ObservableCollection<int?>)value;
            var newItems = new ObservableCollection<string>();

            foreach (var item in intItems)
            {
                // Example: {2, 5, 6, null} gives two labels, the N_2ND_WEEK and N_5TH_WEEK texts.
                // The 6 and the null match no branch.
                if (item == 1)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.N_1ST_WEEK"));
                }
                else if (item == 2)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.N_2ND_WEEK"));
                }
                else if (item == 3)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.N_3RD_WEEK"));
                }
                else if (item == 4)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.N_4TH_WEEK"));
                }
                else if (item == 5)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.N_5TH_WEEK"));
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
                // Each label is compared in order with the text L returns for each week key, so a
                // label maps back only when it equals that text exactly.
                if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.N_1ST_WEEK"))
                {
                    newItems.Add(1);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.N_2ND_WEEK"))
                {
                    newItems.Add(2);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.N_3RD_WEEK"))
                {
                    newItems.Add(3);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.N_4TH_WEEK"))
                {
                    newItems.Add(4);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.N_5TH_WEEK"))
                {
                    newItems.Add(5);
                }
            }

            return newItems;
        }
    }
}
