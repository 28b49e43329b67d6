/*
 * Turns a collection of nullable bit-rate type codes into a new collection of localized labels,
 * and turns labels back into codes. Code 1 becomes the CBR label and code 2 becomes the VBR label.
 * Any other code, including null, is skipped, so the output can be shorter than the input.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace DrameTo.Converters
{
    public class BitTypeItemsdToNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A null input returns null. A value that is not an ObservableCollection<int?> throws
            // at this cast.
            ObservableCollection<int?> items = (ObservableCollection<int?>)value;
            ObservableCollection<string> rt = new ObservableCollection<string>();
            foreach (var item in items)
            {
                if(item == 1)
                    rt.Add(ConverterLocalization.L("Converter.StreamSettingsConverters.CBR"));
                else if(item == 2)
                    rt.Add(ConverterLocalization.L("Converter.StreamSettingsConverters.VBR"));
            }

            return rt;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            ObservableCollection<string> items = (ObservableCollection<string>)value;
            ObservableCollection<int?> rt = new ObservableCollection<int?>();
            foreach (var item in items)
            {
                // Labels are compared with the strings for the current language, so a label made
                // under another language matches nothing and is dropped. For example, [CBR, other]
                // gives [1].
                if (item == ConverterLocalization.L("Converter.StreamSettingsConverters.CBR"))
                    rt.Add(1);
                else if (item == ConverterLocalization.L("Converter.StreamSettingsConverters.VBR"))
                    rt.Add(2);
            }

            return rt;
        }
    }
}
