using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

/// <summary>
/// Font sizes are stored as the raw values 16, 32 and 64, not as indexes, and shown as small,
/// medium and large.
/// </summary>
public class OSDFontSizeConverter : IValueConverter, IMultiValueConverter
    {
        public static OSDFontSizeConverter Instance { get; } = new OSDFontSizeConverter();

        // 데이터 값범위 정보로 이름 값은 얻는데 사용
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            int? dataValue = (int?)value;

            if (dataValue == 16) return ConverterLocalization.L("Converter.DeviceSettingsConverters.SMALL");
            else if (dataValue == 32) return ConverterLocalization.L("Converter.DeviceSettingsConverters.MEDIUM");
            else if (dataValue == 64) return ConverterLocalization.L("Converter.DeviceSettingsConverters.LARGE");

            // Any other size value, such as 24, shows as an empty string and converts back to -1.
            return string.Empty;
        }

        // 이름 값으로 데이터 값범위 정보값을 얻는데 사용
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            // The cast throws if the value handed back is not a string.
            string dataName = (string)value;
            if (dataName == ConverterLocalization.L("Converter.DeviceSettingsConverters.SMALL")) return 16;
            else if (dataName == ConverterLocalization.L("Converter.DeviceSettingsConverters.MEDIUM")) return 32;
            else if (dataName == ConverterLocalization.L("Converter.DeviceSettingsConverters.LARGE")) return 64;

            return -1;
        }

        // OSDFontSizeConverter.Instance 인스턴스가 가지고 있는 Convert(값이 1개) 메소드를 IMultiValueConverter 인터페이스의 Convert(값이 여러개) 메소드에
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
