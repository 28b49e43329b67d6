/*
 * Maps a stored port mapping mode number to a boolean for a two-state control, and back again: 1
 * becomes false and 2 becomes true.
 */
using System;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters
{
    public class PortMapModeConverter : IValueConverter
    {
        public static PortMapModeConverter Instance { get; } = new PortMapModeConverter();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // This is an unboxing cast, so a value that is not a boxed int throws
            // InvalidCastException. Any number other than 1 or 2 returns null, which leaves the
            // control with no value.
            int intItem = (int)value;
            switch (intItem)
            {
                case 1: // false at PortMapMode combox 
                    return false;
                case 2: // true at PortMapMode combox 
                    return true;
                default: return null;
            }
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // Writing back yields 1 for false and 2 for true, so Convert(ConvertBack(x)) returns
            // x.
            bool boolItem = (bool)value;
            if (boolItem == false)
            {
                return 1;
            }
            else if (boolItem == true)
            {
                return 2;
            }
            else return null;
        }
    }
}
