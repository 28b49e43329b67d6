/*
 * Shows the scene setting as a localized indoor or outdoor label and maps a chosen label back to 0
 * or 1. The multi-value form displays only the first value and leaves sources untouched when the
 * target changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Data;
using Avalonia.Data.Converters;


namespace DrameTo.Converters
{
    public class SceneConverter : IValueConverter, IMultiValueConverter
    {
        public static SceneConverter Instance { get; } = new SceneConverter();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // This is a direct cast to int, so the value must be a boxed int; a nullable int that
            // has a value also works, but a double or string throws.
            int intItem = (int)value;
            switch (intItem)
            {
                case 0:
                    return ConverterLocalization.L("Converter.SensorSettingsConverters.INDOOR");
                case 1:
                    return ConverterLocalization.L("Converter.SensorSettingsConverters.OUTDOOR");
                // Codes other than 0 and 1, such as 2, show an empty label.
                default:
                    return String.Empty;
            }
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            string strItem = (string)value;
            if (strItem == ConverterLocalization.L("Converter.SensorSettingsConverters.INDOOR"))
            {
                return 0;
            }
            else if (strItem == ConverterLocalization.L("Converter.SensorSettingsConverters.OUTDOOR"))
            {
                return 1;
            }
            else
            {
                // Any other text gives -1, a code that neither label maps to.
                return -1;
            }
        }

        public object? Convert(IList<object?>? values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Null or empty lists give null.
            if (values == null || values.Count == 0) return null;

            return Convert(values[0], targetType, parameter, culture);
        }

        public object? ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            return BindingOperations.DoNothing;
        }
    }
}
