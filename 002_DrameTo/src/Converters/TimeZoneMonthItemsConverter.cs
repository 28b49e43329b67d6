/*
 * Builds the item list for a month selector. A list of month numbers, 1 for January to 12 for
 * December, becomes a list of localized month names, and a list of names becomes a list of numbers
 * again. Conversion is per entry and in order, filling a new ObservableCollection each time. The
 * bound source collection is only read, and later changes to it are not reflected in the returned
 * list. Entries with no match, such as 0, 13, null or an unknown name, are left out, so the result
 * can be shorter than the input.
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
    public class TimeZoneMonthItemsConverter : IValueConverter
    {
        /// <summary>
        /// The converter keeps no state between calls, so this one instance is shared by every
        /// binding that refers to it.
        /// </summary>
        public static TimeZoneMonthItemsConverter Instance { get; } = new TimeZoneMonthItemsConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // Throws InvalidCastException if the value is not an ObservableCollection of nullable
            // ints, for example a List<int> or a collection of non-nullable ints.
            var intItems = (ObservableCollection<int?>)value;
            var newItems = new ObservableCollection<string>();

            // Example: {12, 1, 1, 0} gives three names in this order: the DEC, JAN and JAN texts.
            // The duplicate stays and the 0 is dropped.
            foreach (var item in intItems)
            {
                // A null entry compares unequal to every month number under nullable comparison,
                // so it falls through all twelve branches.
                if (item == 1)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.JAN"));
                }
                else if (item == 2)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.FEB"));
                }
                else if (item == 3)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.MAR"));
                }
                else if (item == 4)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.APR"));
                }
                else if (item == 5)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.MAY"));
                }
                else if (item == 6)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.JUN"));
                }
                else if (item == 7)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.JUL"));
                }
                else if (item == 8)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.AUG"));
                }
                else if (item == 9)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.SEP"));
                }
                else if (item == 10)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.OCT"));
                }
                else if (item == 11)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.NOV"));
                }
                else if (item == 12)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.DEC"));
                }
            }

            return newItems;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // A value that is not an ObservableCollection of strings throws InvalidCastException.
            // Null entries match no label and are skipped.
            var stringItems = (ObservableCollection<string>)value;
            var newItems = new ObservableCollection<int?>();

            foreach (var item in stringItems)
            {
                // Each name is checked against the text L returns for JAN, FEB and so on until one
                // is equal, so each entry may call L up to twelve times. Only names equal to L's
                // current text for a key map back.
                if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.JAN"))
                {
                    newItems.Add(1);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.FEB"))
                {
                    newItems.Add(2);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.MAR"))
                {
                    newItems.Add(3);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.APR"))
                {
                    newItems.Add(4);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.MAY"))
                {
                    newItems.Add(5);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.JUN"))
                {
                    newItems.Add(6);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.JUL"))
                {
                    newItems.Add(7);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.AUG"))
                {
                    newItems.Add(8);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.SEP"))
                {
                    newItems.Add(9);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.OCT"))
                {
                    newItems.Add(10);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.NOV"))
                {
                    newItems.Add(11);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.DEC"))
                {
                    newItems.Add(12);
                }
            }

            return newItems;
        }
    }
}
