/*
 * Converts a collection of nullable video system codes into localized labels and back. Code 0
 * becomes NTSC, code 1 becomes PAL, and other codes are left out. Each call only reads its input
 * and builds a new collection.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace DrameTo.Converters
{
    public class CVBSVideoSystemItemsConverter : IValueConverter
    {
        /// <summary>
        /// One shared instance is enough because the converter holds no state.
        /// </summary>
        public static CVBSVideoSystemItemsConverter Instance { get; } = new CVBSVideoSystemItemsConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            ObservableCollection<int?> items = (ObservableCollection<int?>)value;
            ObservableCollection<string> rt = new ObservableCollection<string>();
            foreach (var item in items)
            {
                // Here NTSC is code 0, unlike the bit-type converters, whose codes start at 1. For
                // example, [1, 0, 5] gives [PAL, NTSC].
                if (item == 0)
                    rt.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.NTSC"));
                else if (item == 1)
                    rt.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.PAL"));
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
                // Only exact matches with the current language's labels are kept, and they stay in
                // input order.
                if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.NTSC"))
                    rt.Add(0);
                else if (item == ConverterLocalization.L("Converter.DeviceSettingsConverters.PAL"))
                    rt.Add(1);
            }

            return rt;
        }
    }
}
