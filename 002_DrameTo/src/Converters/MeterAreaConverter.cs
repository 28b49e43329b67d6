using Avalonia.Data.Converters;
using DrameTo.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Spot metering is 0 and average metering is 1. Any other int displays as "Unknown".
    /// </summary>
    public class MeterAreaConverter : IValueConverter, IMultiValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue switch
                {
                    0 => LocalizationManager.Instance["Spot Metering"],
                    1 => LocalizationManager.Instance["Average Metering"],
                    _ => LocalizationManager.Instance["Unknown"]
                };
            }
            return LocalizationManager.Instance["Unknown"];
        }

        /// <summary>
        /// The second bound value is unused. It only triggers re-evaluation when CurrentCulture
        /// changes. An empty list yields "Unknown".
        /// </summary>
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(values.Count > 0 ? values[0] : null, targetType, parameter, culture);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var displayText = (string?)value;

            if (displayText == LocalizationManager.Instance["Spot Metering"])
                return 0;
            if (displayText == LocalizationManager.Instance["Average Metering"])
                return 1;
            // "Unknown" or stale text selects spot metering (0).
            return 0;
        }
    }
}
