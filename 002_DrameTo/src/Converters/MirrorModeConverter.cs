using Avalonia.Data.Converters;
using DrameTo.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Four orientations, from 0 for normal to 3 for 180° rotation. The degree sign is part of the
    /// lookup key.
    /// </summary>
    public class MirrorModeConverter : IValueConverter, IMultiValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue switch
                {
                    0 => LocalizationManager.Instance["Normal"],
                    1 => LocalizationManager.Instance["Horizontal Mirror"],
                    2 => LocalizationManager.Instance["Vertical Flip"],
                    3 => LocalizationManager.Instance["180° Rotation"],
                    _ => LocalizationManager.Instance["Unknown"]
                };
            }
            return LocalizationManager.Instance["Unknown"];
        }

        /// <summary>
        /// Values after the first, such as the culture binding, are ignored. With no values the
        /// result is "Unknown".
        /// </summary>
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(values.Count > 0 ? values[0] : null, targetType, parameter, culture);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var displayText = (string?)value;

            // Comparison is ordinal and case-sensitive against the current language only.
            if (displayText == LocalizationManager.Instance["Normal"])
                return 0;
            if (displayText == LocalizationManager.Instance["Horizontal Mirror"])
                return 1;
            if (displayText == LocalizationManager.Instance["Vertical Flip"])
                return 2;
            if (displayText == LocalizationManager.Instance["180° Rotation"])
                return 3;
            // Anything unmatched maps back to normal (0).
            return 0;
        }
    }
}
