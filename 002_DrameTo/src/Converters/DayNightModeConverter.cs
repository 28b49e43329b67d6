/*
 * Translates the day/night mode number into a localized label for display, and translates the
 * label back into the number. Convert and ConvertBack share one fixed table of four codes (0 auto,
 * 1 day, 2 night, 3 timing), each looked up through ConverterLocalization.L by the same keys. A
 * label round-trips only while L gives the same text for a key. The multi-value form shows the
 * first bound value and never writes back.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrameTo.Converters
{
    public class DayNightModeConverter : IValueConverter, IMultiValueConverter
    {
        public static DayNightModeConverter Instance { get; } = new DayNightModeConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The value must box an int; another type makes this unboxing throw.
            int? val = (int?)value;
            if (val == 0)
            {
                return ConverterLocalization.L("Common.Label.Auto");
            }
            else if (val == 1)
            {
                return ConverterLocalization.L("Converter.SensorSettingsConverters.DAY_MODE");
            }
            else if (val == 2)
            {
                return ConverterLocalization.L("Converter.SensorSettingsConverters.NIGHT_MODE");
            }
            else if (val == 3)
            {
                return ConverterLocalization.L("Converter.SensorSettingsConverters.TIMING");
            }

            // Codes outside 0–3, for example 7, get an empty label.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            string val = (string)value;
            if (val == ConverterLocalization.L("Common.Label.Auto"))
            {
                return 0;
            }
            else if (val == ConverterLocalization.L("Converter.SensorSettingsConverters.DAY_MODE"))
            {
                return 1;
            }
            else if (val == ConverterLocalization.L("Converter.SensorSettingsConverters.NIGHT_MODE"))
            {
                return 2;
            }
            else if (val == ConverterLocalization.L("Converter.SensorSettingsConverters.TIMING"))
            {
                return 3;
            }

            // Text that matches none of the four labels gives -1, which is outside the valid
            // codes.
            return -1;
        }

        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count == 0) return null;
            // Only values[0] is converted; extra bindings are ignored.
            return this.Convert(values[0], targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // DoNothing leaves every source unchanged when the target changes.
            return Avalonia.Data.BindingOperations.DoNothing;
        }
    }
}
