/*
 * Converts a month number into its localized short name and back, where 1 is January and 12 is
 * December. It serves ordinary two-way bindings and one-way multi-bindings. The single-value pair
 * holds the mapping. The multi-value Convert passes its first value to it, and the multi-value
 * ConvertBack never pushes a value back to the sources. Month numbers are one-based here, while
 * the day-of-week converters start at 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters
{
    public class TimeZoneMonthConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// No fields are kept, so one shared instance is enough for all bindings that use it.
        /// </summary>
        public static TimeZoneMonthConverter Instance { get; } = new TimeZoneMonthConverter();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // This is an unboxing cast. Null has already returned above, but a value of another
            // type, such as a long or a string, throws InvalidCastException.
            int intItem = (int)value;
            switch (intItem)
            {
                case 1:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.JAN");
                case 2:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.FEB");
                case 3:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.MAR");
                case 4:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.APR");
                case 5:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.MAY");
                case 6:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.JUN");
                case 7:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.JUL");
                case 8:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.AUG");
                case 9:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.SEP");
                case 10:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.OCT");
                case 11:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.NOV");
                case 12:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.DEC");
                // Numbers outside 1 to 12, including 0, give an empty string, so the target shows
                // blank text instead of null.
                default: return String.Empty;
            }
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            string strItem = (string)value;
            // Each comparison calls L again with a key and tests for exact equality. A name that
            // matches none of the twelve returns -1, and passing -1 to Convert gives an empty
            // string.
            if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.JAN")) { return 1; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.FEB")) { return 2; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.MAR")) { return 3; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.APR")) { return 4; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.MAY")) { return 5; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.JUN")) { return 6; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.JUL")) { return 7; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.AUG")) { return 8; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.SEP")) { return 9; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.OCT")) { return 10; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.NOV")) { return 11; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.DEC")) { return 12; }
            else return -1;
        }

        public object? Convert(IList<object?>? values, Type targetType, object? parameter, CultureInfo culture)
        {
            // A null or empty list returns null. Only values[0] is used, and any further values
            // are ignored.
            if (values == null || values.Count == 0) return null;

            return Convert(values[0], targetType, parameter, culture);
        }

        public object? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            // Returning DoNothing makes the binding skip the update, so the multi-binding stays
            // one-way from source to target.
            return BindingOperations.DoNothing;
        }
    }
}
