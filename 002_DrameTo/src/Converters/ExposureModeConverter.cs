using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

/// <summary>
/// Maps exposure mode codes to labels: 0 is Auto, 1 is Manual and 2 is shutter priority.
/// </summary>
public class ExposureModeConverter : IValueConverter, IMultiValueConverter
    {
        public static ExposureModeConverter Instance { get; } = new ExposureModeConverter();

        // 데이터 값범위 정보로 이름 값은 얻는데 사용
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            int? dataValue = (int?)value;

            if (dataValue == 0) return ConverterLocalization.L("Common.Label.Auto");
            else if (dataValue == 1) return ConverterLocalization.L("Common.Label.Manual");
            else if (dataValue == 2) return ConverterLocalization.L("Converter.SensorSettingsConverters.SHUTTER_PRIORITY");

            // Codes outside 0 to 2 show as an empty string, which converts back to -1, not to the
            // original code.
            return string.Empty;
        }

        // 이름 값으로 데이터 값범위 정보값을 얻는데 사용
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            // The cast throws if the control hands back anything other than a string.
            string dataName = (string)value;

            if (dataName == ConverterLocalization.L("Common.Label.Auto")) return 0;
            else if (dataName == ConverterLocalization.L("Common.Label.Manual")) return 1;
            else if (dataName == ConverterLocalization.L("Converter.SensorSettingsConverters.SHUTTER_PRIORITY")) return 2;

            return -1;
        }

        // ExposureModeConverter.Instance 인스턴스가 가지고 있는 Convert(값이 1개) 메소드를 IMultiValueConverter 인터페이스의 Convert(값이 여러개) 메소드에 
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
