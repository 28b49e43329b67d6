using Avalonia.Data.Converters;
using DrameTo.Localization;
using System;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Two states only: 0 shows as disabled, 1 as enabled, any other int as "Unknown".
    /// </summary>
    public class AntiShakeConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue switch
                {
                    0 => LocalizationManager.Instance["Disabled"],
                    1 => LocalizationManager.Instance["Enabled"],
                    _ => LocalizationManager.Instance["Unknown"]
                };
            }
            return LocalizationManager.Instance["Unknown"];
        }

        /// <summary>
        /// Labels are looked up in the current language, so text produced before a language switch
        /// no longer matches and becomes 0.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var displayText = (string?)value;

            if (displayText == LocalizationManager.Instance["Disabled"])
                return 0;
            if (displayText == LocalizationManager.Instance["Enabled"])
                return 1;
            return 0;
        }
    }
}
