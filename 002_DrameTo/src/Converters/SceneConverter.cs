using Avalonia.Data.Converters;
using DrameTo.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Outdoor is 0 and indoor is 1. Any other int, or a non-int, shows "Unknown".
    /// </summary>
    public class SceneConverter : IValueConverter, IMultiValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue switch
                {
                    0 => LocalizationManager.Instance["Outdoor Scene"],
                    1 => LocalizationManager.Instance["Indoor Scene"],
                    _ => LocalizationManager.Instance["Unknown"]
                };
            }
            return LocalizationManager.Instance["Unknown"];
        }

        /// <summary>
        /// Reads only the first value. The extra culture binding just forces a refresh after a
        /// language change.
        /// </summary>
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(values.Count > 0 ? values[0] : null, targetType, parameter, culture);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var displayText = (string?)value;

            if (displayText == LocalizationManager.Instance["Outdoor Scene"])
                return 0;
            if (displayText == LocalizationManager.Instance["Indoor Scene"])
                return 1;
            // Unmatched or outdated text returns outdoor (0).
            return 0;
        }
    }
}
