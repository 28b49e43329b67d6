/*
 * Converts a week number, 1 through 5, to a localized first-to-fifth week label and back, for
 * two-way bindings and one-way multi-bindings. The multi-value Convert passes its first value on
 * to the single-value Convert. The multi-value ConvertBack leaves the sources unchanged.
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
    public class TimeZoneWeekConverter : IValueConverter, IMultiValueConverter
    {
        public static TimeZoneWeekConverter Instance { get; } = new TimeZoneWeekConverter();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // A value other than a boxed int throws InvalidCastException. Numbers outside 1 to 5,
            // such as 0 or 6, give an empty string.
            int intItem = (int)value;
            switch (intItem)
            {
                case 1:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.N_1ST_WEEK");
                case 2:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.N_2ND_WEEK");
                case 3:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.N_3RD_WEEK");
                case 4:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.N_4TH_WEEK");
                case 5:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.N_5TH_WEEK");
                default: return String.Empty;
            }
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            string strItem = (string)value;
            // A label is matched in turn by exact equality with the text L returns for each key.
            // Anything else gives -1, which Convert shows as an empty string.
            if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.N_1ST_WEEK")) { return 1; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.N_2ND_WEEK")) { return 2; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.N_3RD_WEEK")) { return 3; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.N_4TH_WEEK")) { return 4; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.N_5TH_WEEK")) { return 5; }
            else return -1;
        }

        public object? Convert(IList<object?>? values, Type targetType, object? parameter, CultureInfo culture)
        {
            // A null or empty list yields null, and any values after the first are ignored.
            if (values == null || values.Count == 0) return null;

            return Convert(values[0], targetType, parameter, culture);
        }

        public object? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            // DoNothing makes the binding skip writing, so edits in the target do not reach the
            // sources.
            return BindingOperations.DoNothing;
        }
    }
}
