using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

/// <summary>
/// Single-value encoder level mapping; unlike the list version, any code other than 1, 2 or 3,
/// including 0, shows as NONE.
/// </summary>
public class EncLevelTypeToNameConverter : IValueConverter, IMultiValueConverter
    {
        public static EncLevelTypeToNameConverter Instance { get; } = new EncLevelTypeToNameConverter();

        // 데이터 값범위 정보로 이름 값은 얻는데 사용
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            int? dataValue = (int?)value;

            if (dataValue == 1) return ConverterLocalization.L("Converter.StreamSettingsConverters.LOW");
            else if (dataValue == 2) return ConverterLocalization.L("Converter.StreamSettingsConverters.MID");
            else if (dataValue == 3) return ConverterLocalization.L("Converter.StreamSettingsConverters.HIGH");

            // Falling through to NONE means an unknown code round-trips back to 0 rather than
            // keeping its original value.
            return ConverterLocalization.L("Converter.StreamSettingsConverters.NONE");
        }

        // 이름 값으로 데이터 값범위 정보값을 얻는데 사용
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            string dataName = (string)value;
            if (dataName == ConverterLocalization.L("Converter.StreamSettingsConverters.LOW")) return 1;
            else if (dataName == ConverterLocalization.L("Converter.StreamSettingsConverters.MID")) return 2;
            else if (dataName == ConverterLocalization.L("Converter.StreamSettingsConverters.HIGH")) return 3;

            // Any unrecognized label, including NONE itself, becomes 0.
            return 0;
        }

        // EncLevelTypeToNameConverter.Instance 인스턴스가 가지고 있는 Convert(값이 1개) 메소드를 IMultiValueConverter 인터페이스의 Convert(값이 여러개) 메소드에
        // 호출해서 그 결과를 반환하는 방식으로 구현한다.
        public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Count == 0) return null!;

            // Only the first bound value is used; any further values in a multi-binding are
            // ignored.
            return Convert(values[0], targetType, parameter, culture);
        }

        // 여러 값의 역변환은 지원하지 않는다.
        public object ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return BindingOperations.DoNothing; // 바인딩 원본 값을 변경하지 않도록 한다.
        }
    }
