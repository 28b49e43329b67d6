/*
 * Maps a single bit-rate type code to its localized label and back. It also serves as a
 * multi-value converter that uses only its first input. Code 1 gives the CBR label, 2 gives the
 * VBR label, and any other non-null code gives an empty string.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DrameTo.Converters
{
    public class BitTypeToNameConverter : IValueConverter, IMultiValueConverter
    {       
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            int? val = (int?)value;
            if (val == 1)
            {
                return ConverterLocalization.L("Converter.StreamSettingsConverters.CBR");
            }
            else if (val == 2)
            {
                return ConverterLocalization.L("Converter.StreamSettingsConverters.VBR");
            }
           
            // Codes other than 1 and 2 end up here, so for example 3 shows as blank.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            string val = (string)value;
            if(val == ConverterLocalization.L("Converter.StreamSettingsConverters.CBR"))
            {
                return 1;
            }
            else if (val == ConverterLocalization.L("Converter.StreamSettingsConverters.VBR"))
            {
                return 2;
            }

            // A string that matches neither label yields -1 rather than null.
            return -1;
        }

        public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count == 0) return null;
            // Values after the first are ignored, and an empty or null list yields null.
            return this.Convert(values[0], targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // DoNothing tells the binding to leave its sources unchanged.
            return Avalonia.Data.BindingOperations.DoNothing;
        }
    }
}
