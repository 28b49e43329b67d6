/*
 * Converts collections of OSD font sizes to localized size names and back. The stored values 16,
 * 32 and 64 map to the small, medium and large labels. The same three pairs are used in both
 * directions, so a collection of known sizes survives a round trip unchanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

public class OSDFontSizeItemsConverter : IValueConverter
    {
        // 기본 인스턴스
        public static OSDFontSizeItemsConverter Instance { get; } = new OSDFontSizeItemsConverter();

        // OSDFontSizeItems 값을 Name 으로 변환
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            // The cast requires an ObservableCollection<int?> and throws InvalidCastException
            // otherwise.
            var nameCollection = (ObservableCollection<int?>)value;
            var dataNames = new ObservableCollection<string>();

            foreach (int? data in nameCollection)
            {
                // Only exact matches count: a size such as 24 between the listed steps is not
                // rounded to the nearest label and is skipped, so {16, 24, 64} gives small and
                // large.
                if (data == 16)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.SMALL"));
                }
                else if (data == 32)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.MEDIUM"));
                }
                else if (data == 64)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.LARGE"));
                }
            }

            return dataNames;
        }

        // OSDFontSizeItems 의 Name 값을 데이터 값으로 변환
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            var nameCollection = (ObservableCollection<string>)value;
            // A new collection is returned, so the bound target does not share the list it
            // received.
            var dataNames = new ObservableCollection<int?>();

            foreach (string name in nameCollection)
            {
                // Matching uses the exact localized label text, so a changed language between
                // Convert and ConvertBack leaves nothing matched.
                if (name == ConverterLocalization.L("Converter.DeviceSettingsConverters.SMALL"))
                {
                    dataNames.Add(16);
                }
                else if (name == ConverterLocalization.L("Converter.DeviceSettingsConverters.MEDIUM"))
                {
                    dataNames.Add(32);
                }
                else if (name == ConverterLocalization.L("Converter.DeviceSettingsConverters.LARGE"))
                {
                    dataNames.Add(64);
                }
            }

            return dataNames;
        }
    }
