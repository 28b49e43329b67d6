using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

/// <summary>
/// Metering area codes are not contiguous: 0 is the centre point, 1 is the centre area and 4 is the
/// whole frame.
/// </summary>
public class MeterAreaConverter : IValueConverter, IMultiValueConverter
    {
        public static MeterAreaConverter Instance { get; } = new MeterAreaConverter();

        // 데이터 값범위 정보로 이름 값은 얻는데 사용
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            int? dataValue = (int?)value;

            if (dataValue == 0) return ConverterLocalization.L("Converter.SensorSettingsConverters.CENTRE_POINT");
            else if (dataValue == 1) return ConverterLocalization.L("Converter.SensorSettingsConverters.CENTRE_AREA");
            else if (dataValue == 4) return ConverterLocalization.L("Converter.SensorSettingsConverters.WHOLE");

            // Codes 2 and 3, or any other code, show as an empty string.
            return string.Empty;
        }

        // 이름 값으로 데이터 값범위 정보값을 얻는데 사용
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            string dataName = (string)value;
            if (dataName == ConverterLocalization.L("Converter.SensorSettingsConverters.CENTRE_POINT")) return 0;
            else if (dataName == ConverterLocalization.L("Converter.SensorSettingsConverters.CENTRE_AREA")) return 1;
            else if (dataName == ConverterLocalization.L("Converter.SensorSettingsConverters.WHOLE")) return 4;

            // -1 marks a label outside the three known areas.
            return -1;
        }

        // MeterAreaConverter.Instance 인스턴스가 가지고 있는 Convert(값이 1개) 메소드를 IMultiValueConverter 인터페이스의 Convert(값이 여러개) 메소드에
        // 호출해서 그 결과를 반환하는 방식으로 구현한다.
        public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count == 0) return null!;

            // Only the first bound value is used; any extra values in the multi-binding are
            // ignored.
            return Convert(values[0], targetType, parameter, culture);
        }

        // 여러 값의 역변환은 지원하지 않는다.
        public object ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return BindingOperations.DoNothing; // 바인딩 원본 값을 변경하지 않도록 한다.
        }
    }
