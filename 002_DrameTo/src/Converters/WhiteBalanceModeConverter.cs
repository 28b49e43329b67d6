using Avalonia.Data.Converters;
using DrameTo.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Auto is 0 and manual is 1. ConvertBack must mirror these pairs, or a new code will display
    /// but save back as 0.
    /// </summary>
    public class WhiteBalanceModeConverter : IValueConverter, IMultiValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue switch
                {
                    0 => LocalizationManager.Instance["Auto"],
                    1 => LocalizationManager.Instance["Manual"],
                    _ => LocalizationManager.Instance["Unknown"]
                };
            }
            return LocalizationManager.Instance["Unknown"];
        }

        /// <summary>
        /// The culture value in the second slot is never read. Its change alone re-runs the
        /// conversion.
        /// </summary>
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(values.Count > 0 ? values[0] : null, targetType, parameter, culture);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var displayText = (string?)value;

            if (displayText == LocalizationManager.Instance["Auto"])
                return 0;
            if (displayText == LocalizationManager.Instance["Manual"])
                return 1;
            // Text from another language, or "Unknown", returns auto (0).
            return 0;
        }
    }
}
