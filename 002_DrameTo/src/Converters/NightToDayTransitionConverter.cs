using Avalonia.Data.Converters;
using DrameTo.Localization;
using System;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Same codes and labels as DayToNightTransitionConverter. Keep the two in step when adding a
    /// level.
    /// </summary>
    public class NightToDayTransitionConverter : IValueConverter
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
        /// Text matching no current label, "Unknown" included, becomes 1 rather than the 0 used by
        /// the mode converters.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var displayText = (string?)value;

            if (displayText == LocalizationManager.Instance["Low Sensitivity"])
                return 0;
            if (displayText == LocalizationManager.Instance["Medium Sensitivity"])
                return 1;
            if (displayText == LocalizationManager.Instance["High Sensitivity"])
                return 2;
            return 1; // Default to Medium Sensitivity
        }
    }
}
