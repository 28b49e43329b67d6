/*
 * Converts collections of metering area codes to localized names and back. The codes are 0 for
 * centre point, 1 for centre area and 4 for whole. No label exists for 2 or 3, so those codes are
 * dropped along with any other unlisted value. Each direction returns a newly built collection in
 * input order.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

public class MeterAreaItemsConverter : IValueConverter
    {
        // 기본 인스턴스
        public static MeterAreaItemsConverter Instance { get; } = new MeterAreaItemsConverter();

        // MeterAreaItems 값을 Name 으로 변환
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            // Any value other than an ObservableCollection<int?> makes this cast throw.
            var nameCollection = (ObservableCollection<int?>)value;
            var dataNames = new ObservableCollection<string>();

            foreach (int? data in nameCollection)
            {
                if (data == 0)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.CENTRE_POINT"));
                }
                else if (data == 1)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.CENTRE_AREA"));
                }
                else if (data == 4)
                {
                    // Here 4, not 2, is the whole-area code, and ConvertBack writes 4 back, so the
                    // two directions stay in step; {0, 4} becomes centre point and whole, then
                    // returns to {0, 4}.
                    dataNames.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.WHOLE"));
                }
            }

            return dataNames;
        }

        // MeterAreaItems 의 Name 값을 데이터 값으로 변환
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null list of names gives null, not an empty collection.
            if (value == null) return null!;

            var nameCollection = (ObservableCollection<string>)value;
            var dataNames = new ObservableCollection<int?>();

            foreach (string name in nameCollection)
            {
                if (name == ConverterLocalization.L("Converter.SensorSettingsConverters.CENTRE_POINT"))
                {
                    dataNames.Add(0);
                }
                else if (name == ConverterLocalization.L("Converter.SensorSettingsConverters.CENTRE_AREA"))
                {
                    dataNames.Add(1);
                }
                else if (name == ConverterLocalization.L("Converter.SensorSettingsConverters.WHOLE"))
                {
                    dataNames.Add(4);
                }
            }

            return dataNames;
        }
    }
