/*
 * Converts collections of OSD font alignment codes, 0 for left and 1 for right, into localized
 * names and back. Any other code, a null element, or a name that matches neither label is left
 * out, so the result may be shorter than its input.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

public class OSDFontAlignmentItemsConverter : IValueConverter
    {
        // 기본 인스턴스
        public static OSDFontAlignmentItemsConverter Instance { get; } = new OSDFontAlignmentItemsConverter();

        // OSDFontAlignmentItems 값을 Name 으로 변환
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            // Throws InvalidCastException for any type other than ObservableCollection<int?>.
            var nameCollection = (ObservableCollection<int?>)value;
            var dataNames = new ObservableCollection<string>();

            foreach (int? data in nameCollection)
            {
                // For example {1, 0, 7} becomes right then left; 7 has no label and adds nothing.
                if (data == 0)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.LEFT"));
                }
                else if (data == 1)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.DeviceSettingsConverters.RIGHT"));
                }
            }

            return dataNames;
        }

        // OSDFontAlignmentItems 의 Name 값을 데이터 값으로 변환
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            var nameCollection = (ObservableCollection<string>)value;
            // The result holds int? codes, the same element type that Convert accepts, so it can
            // be fed straight back in.
            var dataNames = new ObservableCollection<int?>();

            foreach (string name in nameCollection)
            {
                if (name == ConverterLocalization.L("Converter.DeviceSettingsConverters.LEFT"))
                {
                    dataNames.Add(0);
                }
                else if (name == ConverterLocalization.L("Converter.DeviceSettingsConverters.RIGHT"))
                {
                    dataNames.Add(1);
                }
            }

            return dataNames;
        }
    }
