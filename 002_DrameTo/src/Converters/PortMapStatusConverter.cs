/*
 * Shows a boolean port mapping state as a localized ACTIVE or INACTIVE label, and reads such a
 * label back as a boolean.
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
    public class PortMapStatusConverter : IValueConverter
    {
        public static PortMapStatusConverter Instance { get; } = new PortMapStatusConverter();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            bool boolItem = (bool)value;
            return boolItem == false
                ? ConverterLocalization.L("Converter.NetworkServicesConverters.INACTIVE")
                : ConverterLocalization.L("Converter.NetworkServicesConverters.ACTIVE");
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            string strItem = (string)value;
            // Any text other than the ACTIVE label converts back to false, including the INACTIVE
            // label and any unknown string.
            return strItem == ConverterLocalization.L("Converter.NetworkServicesConverters.ACTIVE");
        }
    }
}
