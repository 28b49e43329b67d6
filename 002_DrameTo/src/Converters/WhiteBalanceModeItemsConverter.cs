/*
 * Converts a collection of nullable white balance mode codes into a collection of localized labels
 * for display, and converts labels back into codes. Codes 0 to 4 and 9 each map to one label. Null
 * items and unknown codes are dropped, so the output can be shorter than the input. ConvertBack
 * matches each label against the strings ConverterLocalization.L returns at the time of that call.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

public class WhiteBalanceModeItemsConverter : IValueConverter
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

        // The cast throws InvalidCastException if the bound value is not an
        // ObservableCollection<int?>.
        ObservableCollection<int?> inputItems = (ObservableCollection<int?>)value;
        ObservableCollection<String> outputItems = new ObservableCollection<string>();

        foreach (var input in inputItems)
        {
            // Example: [0, 3, 7] becomes [Auto, Daylight], because 7 has no case and is skipped.
            switch (input)
            {
                case 0:
                    outputItems.Add(ConverterLocalization.L("Common.Label.Auto"));
                    break;
                case 1:
                    outputItems.Add(
                        ConverterLocalization.L("Converter.SensorSettingsConverters.TUNGSTEN")
                    );
                    break;
                case 2:
                    outputItems.Add(
                        ConverterLocalization.L("Converter.SensorSettingsConverters.FLUORESCENT")
                    );
                    break;
                case 3:
                    outputItems.Add(
                        ConverterLocalization.L("Converter.SensorSettingsConverters.DAYLIGHT")
                    );
                    break;
                case 4:
                    outputItems.Add(
                        ConverterLocalization.L("Converter.SensorSettingsConverters.SHADOW")
                    );
                    break;
                case 9:
                    outputItems.Add(ConverterLocalization.L("Common.Label.Manual"));
                    break;
            }
        }

        return outputItems;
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
        ObservableCollection<String> inputItems = (ObservableCollection<string>)value;
        ObservableCollection<int?> outputItems = new ObservableCollection<int?>();

        foreach (var input in inputItems)
        {
            // The labels are tested in order with ordinal string equality, and the first match
            // decides the code. A label that matches nothing is skipped.
            if (input == ConverterLocalization.L("Common.Label.Auto"))
            {
                outputItems.Add(0);
            }
            else if (input == ConverterLocalization.L("Converter.SensorSettingsConverters.TUNGSTEN"))
            {
                outputItems.Add(1);
            }
            else if (
                input == ConverterLocalization.L("Converter.SensorSettingsConverters.FLUORESCENT")
            )
            {
                outputItems.Add(2);
            }
            else if (
                input == ConverterLocalization.L("Converter.SensorSettingsConverters.DAYLIGHT")
            )
            {
                outputItems.Add(3);
            }
            else if (input == ConverterLocalization.L("Converter.SensorSettingsConverters.SHADOW"))
            {
                outputItems.Add(4);
            }
            else if (input == ConverterLocalization.L("Common.Label.Manual"))
            {
                outputItems.Add(9);
            }
        }
        // A new collection is returned, and the input collection is left unchanged.
        return outputItems;
    }

    /// <summary>
    /// A shared instance that bindings can reference instead of each creating their own converter.
    /// </summary>
    public static WhiteBalanceModeItemsConverter Instance { get; } =
        new WhiteBalanceModeItemsConverter();
}
