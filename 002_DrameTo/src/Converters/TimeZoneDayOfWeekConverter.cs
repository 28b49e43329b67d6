/*
 * Converts a single day-of-week number into its localized short name and back, where 0 is Sunday
 * and 6 is Saturday. It serves ordinary two-way bindings as well as one-way multi-bindings. The
 * multi-value Convert only forwards its first value to the single-value Convert, and the
 * multi-value ConvertBack never writes anything back.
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
    public class TimeZoneDayOfWeekConverter : IValueConverter, IMultiValueConverter
    {
        public static TimeZoneDayOfWeekConverter Instance { get; } = new TimeZoneDayOfWeekConverter();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // Numbers outside 0 to 6 give an empty string rather than null, so the target shows
            // blank text. A value that is not a boxed int throws InvalidCastException.
            int intItem = (int)value;
            switch (intItem)
            {
                case 0:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.SUN");
                case 1:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.MON");
                case 2:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.TUES");
                case 3:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.WED");
                case 4:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.THURS");
                case 5:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.FRI");
                case 6:
                    return ConverterLocalization.L("Converter.DeviceSettingsConverters.SAT");
                default: return String.Empty;
            }
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            string strItem = (string)value;
            // The text is compared in turn with what L returns for each key. Text that matches
            // none of them gives -1, and passing -1 back into Convert yields an empty string.
            if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.SUN")) { return 0; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.MON")) { return 1; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.TUES")) { return 2; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.WED")) { return 3; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.THURS")) { return 4; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.FRI")) { return 5; }
            else if (strItem == ConverterLocalization.L("Converter.DeviceSettingsConverters.SAT")) { return 6; }
            else return -1;
        }

        public object? Convert(IList<object?>? values, Type targetType, object? parameter, CultureInfo culture)
        {
            // A null or empty list gives null. Any values after the first are ignored.
            if (values == null || values.Count == 0) return null;

            return Convert(values[0], targetType, parameter, culture);
        }

        public object? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            // DoNothing tells Avalonia's binding to leave every source untouched, so edits in the
            // target never flow back through the multi-binding.
            return BindingOperations.DoNothing;
        }
    }
}
