/*
 * Maps a CVBS video system code to a localized label for Avalonia bindings and back: 0 shows the
 * NTSC text and 1 the PAL text. The multi-value path forwards only the first value to the
 * single-value conversion.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrameTo.Converters
{
    public class CVBSVideoSystemConverter : IValueConverter, IMultiValueConverter
    {
        public static CVBSVideoSystemConverter Instance { get; } = new CVBSVideoSystemConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // The bound value must be a boxed int, otherwise this cast throws.
            int? val = (int?)value;
            if (val == 0)
            {
                return ConverterLocalization.L("Converter.DeviceSettingsConverters.NTSC");
            }
            else if (val == 1)
            {
                return ConverterLocalization.L("Converter.DeviceSettingsConverters.PAL");
            }

            // Other codes, such as 2, display as an empty string rather than null.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            string val = (string)value;
            // Input must equal the text produced by the same localization lookup for the match to
            // succeed.
            if (val == ConverterLocalization.L("Converter.DeviceSettingsConverters.NTSC"))
            {
                return 0;
            }
            else if (val == ConverterLocalization.L("Converter.DeviceSettingsConverters.PAL"))
            {
                return 1;
            }

            // -1 marks unrecognized text, for example the empty label shown for an unknown code.
            return -1;
        }

        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count == 0) return null;
            return this.Convert(values[0], targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Avalonia leaves every source value unchanged.
            return Avalonia.Data.BindingOperations.DoNothing;
        }
    }
}
