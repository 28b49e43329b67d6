using Avalonia.Data.Converters;
using DrameTo.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Also implements IMultiValueConverter so the view can add a binding on CurrentCulture. That
    /// value is ignored, but its change makes the label re-render in the new language.
    /// </summary>
    public class DayNightModeConverter : IValueConverter, IMultiValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue switch
                {
                    0 => LocalizationManager.Instance["Auto Day/Night"],
                    1 => LocalizationManager.Instance["Always Color"],
                    2 => LocalizationManager.Instance["Always B/W"],
                    3 => LocalizationManager.Instance["Scheduled Day/Night"],
                    _ => LocalizationManager.Instance["Unknown"]
                };
            }
            return LocalizationManager.Instance["Unknown"];
        }

        /// <summary>
        /// Only the first value is read. An empty list converts as null and shows "Unknown".
        /// </summary>
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(values.Count > 0 ? values[0] : null, targetType, parameter, culture);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var displayText = (string?)value;

            // Checks run in order, so if two labels translate to the same text, the earlier code
            // wins.
            if (displayText == LocalizationManager.Instance["Auto Day/Night"])
                return 0;
            if (displayText == LocalizationManager.Instance["Always Color"])
                return 1;
            if (displayText == LocalizationManager.Instance["Always B/W"])
                return 2;
            if (displayText == LocalizationManager.Instance["Scheduled Day/Night"])
                return 3;
            // Any other text selects auto day/night (0).
            return 0;
        }
    }
}
