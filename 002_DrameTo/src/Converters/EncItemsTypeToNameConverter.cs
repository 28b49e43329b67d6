/*
 * Maps a collection of video encoding codes to localized codec names and back, using the same code
 * groups as HelperMethods. Several codes share one name, so the trip back loses detail: each name
 * returns one fixed code.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace DrameTo.Converters
{
    public class EncItemsTypeToNameConverter : IValueConverter
    {
        public static EncItemsTypeToNameConverter Instance { get; } = new EncItemsTypeToNameConverter();
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The elements here are non-nullable ints, unlike in the other items converters, so
            // the value must be an ObservableCollection<int>.
            ObservableCollection<int> items = (ObservableCollection<int>)value;
            ObservableCollection<string> rt = new ObservableCollection<string>();
            foreach (var item in items)
            {
                // Codes 1, 4 and 5 all show as H264, and 7, 8 and 9 all show as H265, so names can
                // repeat. For example, [4, 5, 2] gives [H264, H264, MJPEG].
                if (item == 1 ||
                    item == 4 ||
                    item == 5)
                    rt.Add(ConverterLocalization.L("Converter.StreamSettingsConverters.H264"));
                else if (item == 2)
                    rt.Add(ConverterLocalization.L("Converter.StreamSettingsConverters.MJPEG"));
                else if (item == 7 ||
                    item == 8 ||
                    item == 9)
                    rt.Add(ConverterLocalization.L("Converter.StreamSettingsConverters.H265"));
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
            ObservableCollection<int> rt = new ObservableCollection<int>();
            foreach (var item in items)
            {
                // Each name gives back one code: H264 gives 1, MJPEG gives 2 and H265 gives 8. So
                // [H264, H265] returns [1, 8] whatever codes produced them.
                if (item == ConverterLocalization.L("Converter.StreamSettingsConverters.H264"))
                    rt.Add(1);
                else if (item == ConverterLocalization.L("Converter.StreamSettingsConverters.MJPEG"))
                    rt.Add(2);
                else if (item == ConverterLocalization.L("Converter.StreamSettingsConverters.H265"))
                    rt.Add(8);
            }

            return rt;
        }
    }
}
