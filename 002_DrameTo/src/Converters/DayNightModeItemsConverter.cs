/*
 * Translates a collection of nullable day/night mode codes into localized labels and back, keeping
 * the order. Codes 0 to 3 map to Auto, day mode, night mode and timing. Other codes and null
 * entries are dropped. A list that went through Convert comes back with the same codes only while
 * the language is unchanged.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace DrameTo.Converters
{
    public class DayNightModeItemsConverter : IValueConverter
    {
        /// <summary>
        /// A single stateless instance that can be shared.
        /// </summary>
        public static DayNightModeItemsConverter Instance { get; } = new DayNightModeItemsConverter();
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
                // Auto uses a common label key rather than one of the sensor keys. For example,
                // [3, 0, 7] gives [timing, Auto].
                if (item == 0)
                    rt.Add(ConverterLocalization.L("Common.Label.Auto"));
                else if (item == 1)
                    rt.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.DAY_MODE"));
                else if (item == 2)
                    rt.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.NIGHT_MODE"));
                else if (item == 3)
                    rt.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.TIMING"));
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
                // The checks run in the order Auto, day, night, timing, so if two labels had equal
                // text, the earlier code would win.
                if (item == ConverterLocalization.L("Common.Label.Auto"))
                    rt.Add(0);
                else if (item == ConverterLocalization.L("Converter.SensorSettingsConverters.DAY_MODE"))
                    rt.Add(1);
                else if (item == ConverterLocalization.L("Converter.SensorSettingsConverters.NIGHT_MODE"))
                    rt.Add(2);
                else if (item == ConverterLocalization.L("Converter.SensorSettingsConverters.TIMING"))
                    rt.Add(3);
            }

            return rt;
        }
    }
}
