/*
 * Converts a collection of exposure mode codes into localized names and back: 0 is the automatic
 * label, 1 the manual label and 2 the shutter-priority label. Both directions build a new
 * collection and silently skip entries that match none of the three.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

public class ExposureModeItemsConverter : IValueConverter
    {
        // 기본 인스턴스
        public static ExposureModeItemsConverter Instance { get; } = new ExposureModeItemsConverter();

        // ExposureModeItems 값을 Name 으로 변환
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            // Throws InvalidCastException unless the value really is an
            // ObservableCollection<int?>.
            var nameCollection = (ObservableCollection<int?>)value;
            var dataNames = new ObservableCollection<string>();

            foreach (int? data in nameCollection)
            {
                // A null element compares unequal to every code, so it is skipped like an unknown
                // code; {1, null, 2} gives two names.
                if (data == 0)
                {
                    dataNames.Add(ConverterLocalization.L("Common.Label.Auto"));
                }
                else if (data == 1)
                {
                    dataNames.Add(ConverterLocalization.L("Common.Label.Manual"));
                }
                else if (data == 2)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.SHUTTER_PRIORITY"));
                }
            }

            return dataNames;
        }

        // ExposureModeItems 의 Name 값을 데이터 값으로 변환
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            var nameCollection = (ObservableCollection<string>)value;
            var dataNames = new ObservableCollection<int?>();

            foreach (string name in nameCollection)
            {
                // Names are compared by case-sensitive ordinal equality against labels fetched
                // now, so a name produced under another language setting matches nothing and is
                // dropped.
                if (name == ConverterLocalization.L("Common.Label.Auto"))
                {
                    dataNames.Add(0);
                }
                else if (name == ConverterLocalization.L("Common.Label.Manual"))
                {
                    dataNames.Add(1);
                }
                else if (name == ConverterLocalization.L("Converter.SensorSettingsConverters.SHUTTER_PRIORITY"))
                {
                    dataNames.Add(2);
                }
            }

            return dataNames;
        }
    }
