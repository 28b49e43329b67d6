/*
 * Maps white balance mode codes to localized labels and back. The codes are 0 auto, 1 tungsten, 2
 * fluorescent, 3 daylight, 4 shadow and 9 manual, with 5 to 8 unused. The switch in Convert and
 * the if chain in ConvertBack must therefore list the same pairs. The multi-value Convert feeds
 * its first value through the single-value Convert, and its ConvertBack leaves sources unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

public class WhiteBalanceModeConverter : IValueConverter, IMultiValueConverter
{
    public object? Convert(
        object? value,
        Type targetType,
        object? parameter,
        CultureInfo culture
    )
    {
        if (value == null)
        {
            return null;
        }

        // Unboxing expects an int or null, so a value of another type throws here; the multi-value
        // path differs because it filters with as.
        int? input = (int?)value;

        // A gap code such as 6 falls to the discard arm and shows an empty string.
        return input switch
        {
            0 => ConverterLocalization.L("Common.Label.Auto"),
            1 => ConverterLocalization.L("Converter.SensorSettingsConverters.TUNGSTEN"),
            2 => ConverterLocalization.L("Converter.SensorSettingsConverters.FLUORESCENT"),
            3 => ConverterLocalization.L("Converter.SensorSettingsConverters.DAYLIGHT"),
            4 => ConverterLocalization.L("Converter.SensorSettingsConverters.SHADOW"),
            9 => ConverterLocalization.L("Common.Label.Manual"),
            _ => (string?)string.Empty,
        };
    }

    public object? ConvertBack(
        object? value,
        Type targetType,
        object? parameter,
        CultureInfo culture
    )
    {
        if (value == null)
        {
            return null;
        }
        string input = (string?)value ?? "";

        if (input == ConverterLocalization.L("Common.Label.Auto"))
        {
            return 0;
        }
        else if (input == ConverterLocalization.L("Converter.SensorSettingsConverters.TUNGSTEN"))
        {
            return 1;
        }
        else if (input == ConverterLocalization.L("Converter.SensorSettingsConverters.FLUORESCENT"))
        {
            return 2;
        }
        else if (input == ConverterLocalization.L("Converter.SensorSettingsConverters.DAYLIGHT"))
        {
            return 3;
        }
        else if (input == ConverterLocalization.L("Converter.SensorSettingsConverters.SHADOW"))
        {
            return 4;
        }
        else if (input == ConverterLocalization.L("Common.Label.Manual"))
        {
            return 9;
        }
        else
        {
            // Text that matches no label gives -1, which is not one of the codes Convert shows.
            return -1;
        }
    }

    public object? Convert(
        IList<object?>? values,
        Type targetType,
        object? parameter,
        CultureInfo culture
    )
    {
        // A null or empty list gives null, the same result as an unset first value.
        if (values is null || values.Count == 0)
        {
            return null;
        }

        // Only the first binding value is used. Any extra values are ignored, and a value that is
        // not an int (an unset binding) gives no label.
        int? input = values[0] as int?;
        return Convert(input, targetType, parameter, culture);
    }

    public object? ConvertBack(
        object? value,
        Type[] targetTypes,
        object? parameter,
        CultureInfo culture
    )
    {
        return BindingOperations.DoNothing;
    }

    /// <summary>
    /// Single shared instance; the converter holds no state, so one instance can serve every
    /// binding.
    /// </summary>
    public static WhiteBalanceModeConverter Instance { get; } = new WhiteBalanceModeConverter();
}
