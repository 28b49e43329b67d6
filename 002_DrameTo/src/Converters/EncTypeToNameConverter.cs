using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

/// <summary>
/// Several device codes share one label: 1, 4 and 5 show as H264 and 7, 8 and 9 as H265.
/// </summary>
public class EncTypeToNameConverter : IValueConverter, IMultiValueConverter
    {
        public static EncTypeToNameConverter Instance { get; } = new EncTypeToNameConverter();

        // 데이터 값범위 정보로 이름 값은 얻는데 사용
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no null check here, but a null value casts to a null int? and matches no
            // branch, so it yields an empty string.
            int? dataValue = (int?)value;
            
            if (dataValue == 1 || dataValue == 4 || dataValue == 5) return ConverterLocalization.L("Converter.StreamSettingsConverters.H264");
            else if (dataValue == 2) return ConverterLocalization.L("Converter.StreamSettingsConverters.MJPEG");
            else if (dataValue == 7 || dataValue == 8 || dataValue == 9) return ConverterLocalization.L("Converter.StreamSettingsConverters.H265");

            return string.Empty;
        }

        // 이름 값으로 데이터 값범위 정보값을 얻는데 사용
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not string valueStr) return -1;

            if (valueStr == ConverterLocalization.L("Converter.StreamSettingsConverters.H264")) return 1;
            else if (valueStr == ConverterLocalization.L("Converter.StreamSettingsConverters.MJPEG")) return 2;
            else if (valueStr == ConverterLocalization.L("Converter.StreamSettingsConverters.H265")) return 8;

            // -1 marks a label that is not one of the three encoder names.
            return -1;
        }

        // EncTypeToNameConverter.Instance 인스턴스가 가지고 있는 Convert(값이 1개) 메소드를 IMultiValueConverter 인터페이스의 Convert(값이 여러개) 메소드에
        // 호출해서 그 결과를 반환하는 방식으로 구현한다.
        public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count == 0) return null!;

            return Convert(values[0], targetType, parameter, culture);
        }

        // 여러 값의 역변환은 지원하지 않는다.
        public object ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return BindingOperations.DoNothing; // 바인딩 원본 값을 변경하지 않도록 한다.
        }
    }
