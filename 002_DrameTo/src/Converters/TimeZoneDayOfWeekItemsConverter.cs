/*
 * Turns a list of day-of-week numbers into a list of localized day names for a list control, and a
 * list of names back into numbers. It uses the same 0-for-Sunday to 6-for-Saturday mapping as
 * TimeZoneDayOfWeekConverter. Each direction walks the input in order and fills a new
 * ObservableCollection, so order and duplicates are kept and the bound source list is only read.
 * Numbers outside 0 to 6, null entries and unknown names are dropped, so the output can be shorter
 * than the input.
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
    public class TimeZoneDayOfWeekItemsConverter : IValueConverter
    {
        /// <summary>
        /// The class holds no state, so this single instance can serve every binding that refers to
        /// it.
        /// </summary>
        public static TimeZoneDayOfWeekItemsConverter Instance { get; } = new TimeZoneDayOfWeekItemsConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // A value that is not an ObservableCollection of nullable ints throws
            // InvalidCastException here.
            var intItems = (ObservableCollection<int?>)value;
            var newItems = new ObservableCollection<string>();

            foreach (var item in intItems)
            {
                // Example: {1, null, 6, 9} gives two names, the MON and SAT texts. The null and
                // the 9 match no branch.
                if (item == 0)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.SUN"));
                }
                else if (item == 1)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.MON"));
                }
                else if (item == 2)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.TUES"));
                }
                else if (item == 3)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.WED"));
                }
                else if (item == 4)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.THURS"));
                }
                else if (item == 5)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.FRI"));
                }
                else if (item == 6)
                {
                    newItems.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.SAT"));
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
                // Each name is compared in turn with the text L returns for the keys SUN through
                // SAT, and the first equal one sets the number. A list whose names are not in the
                // text L currently returns maps to an empty list.
                if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.SUN"))
                {
                    newItems.Add(0);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.MON"))
                {
                    newItems.Add(1);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.TUES"))
                {
                    newItems.Add(2);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.WED"))
                {
                    newItems.Add(3);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.THURS"))
                {
                    newItems.Add(4);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.FRI"))
                {
                    newItems.Add(5);
                }
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.SAT"))
                {
                    newItems.Add(6);
                }
            }

            return newItems;
        }
    }
}
