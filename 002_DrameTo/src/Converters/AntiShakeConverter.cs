/*
 * Converts an integer on/off setting to a bool and back, with null returned as null either way.
 */
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace DrameTo.Converters
{
    public class AntiShakeConverter : IValueConverter
    {
        public static AntiShakeConverter Instance { get; } = new AntiShakeConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
           
            return ((int?)value == 1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Only 1 and 0 are ever written back, so a source of 2 that displayed as false returns
            // as 0 once the control writes.
            return ((bool)value) ? 1 : 0;
        }
    }
}
