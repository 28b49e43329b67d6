using Avalonia.Data.Converters;
using DrameTo.Localization;
using System;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Aisle mode codes 0 to 2 map to localized labels and back. ConvertBack must list the same
    /// pairs.
    /// </summary>
    public class AisleModeConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue switch
                {
                    0 => LocalizationManager.Instance["Disabled"],
                    1 => LocalizationManager.Instance["Black To White"],
                    2 => LocalizationManager.Instance["White To Black"],
                    _ => LocalizationManager.Instance["Unknown"]
                };
            }
            // Null and non-int values also show "Unknown". A boxed long counts as non-int here.
            return LocalizationManager.Instance["Unknown"];
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var displayText = (string?)value;

            if (displayText == LocalizationManager.Instance["Disabled"])
                return 0;
            if (displayText == LocalizationManager.Instance["Black To White"])
                return 1;
            if (displayText == LocalizationManager.Instance["White To Black"])
                return 2;
            // Unmatched text, "Unknown" included, saves as 0, so an out-of-range code is lost on a
            // round trip.
            return 0;
        }
    }
}
