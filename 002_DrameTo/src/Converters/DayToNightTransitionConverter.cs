using Avalonia.Data.Converters;
using DrameTo.Localization;
using System;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Implements only IValueConverter, so it cannot back the culture-tracking MultiBinding the
    /// view uses for its combo boxes.
    /// </summary>
    public class DayToNightTransitionConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue switch
                {
                    0 => LocalizationManager.Instance["Low Sensitivity"],
                    1 => LocalizationManager.Instance["Medium Sensitivity"],
                    2 => LocalizationManager.Instance["High Sensitivity"],
                    _ => LocalizationManager.Instance["Unknown"]
                };
            }
            return LocalizationManager.Instance["Unknown"];
        }

        /// <summary>
        /// The sensitivity keys are shared with NightToDayTransitionConverter. Changing a key's
        /// translation changes both lists.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var displayText = (string?)value;

            if (displayText == LocalizationManager.Instance["Low Sensitivity"])
                return 0;
            if (displayText == LocalizationManager.Instance["Medium Sensitivity"])
                return 1;
            // String == is ordinal and case-sensitive, so only the exact current translation
            // matches.
            if (displayText == LocalizationManager.Instance["High Sensitivity"])
                return 2;
            return 1; // Default to Medium Sensitivity
        }
    }
}
