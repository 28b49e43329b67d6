using Avalonia.Data.Converters;
using DrameTo.Localization;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Codes 0 to 3 are auto exposure, auto shutter, manual exposure and shutter priority. A code
    /// added only to Convert displays but saves back as 0.
    /// </summary>
    public class ExposureModeConverter : IValueConverter, IMultiValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is int intValue)
            {
                return intValue switch
                {
                    0 => LocalizationManager.Instance["Auto Exposure"],
                    1 => LocalizationManager.Instance["Auto Shutter"],
                    2 => LocalizationManager.Instance["Manual Exposure"],
                    3 => LocalizationManager.Instance["Shutter Priority"],
                    _ => LocalizationManager.Instance["Unknown"]
                };
            }
            return LocalizationManager.Instance["Unknown"];
        }

        /// <summary>
        /// Only values[0], the item, is converted. The culture binding exists so a language change
        /// re-runs this method.
        /// </summary>
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            return Convert(values.Count > 0 ? values[0] : null, targetType, parameter, culture);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            var displayText = (string?)value;

            // The first matching label wins if two translations coincide. Unmatched text falls
            // through to 0.
            if (displayText == LocalizationManager.Instance["Auto Exposure"])
                return 0;
            if (displayText == LocalizationManager.Instance["Auto Shutter"])
                return 1;
            if (displayText == LocalizationManager.Instance["Manual Exposure"])
                return 2;
            if (displayText == LocalizationManager.Instance["Shutter Priority"])
                return 3;
            return 0;
        }
    }
}
