/*
 * Maps a single OSD font transparency value to a localized name and back, for both single bindings
 * and multi-bindings. Values 0, 16, 32 and 48 correspond to the transparent, translucent,
 * sub-translucent and opaque labels. Unknown values give an empty string going forward and -1
 * going back. The multi-value path forwards only the first bound value, and its reverse leaves the
 * sources untouched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

public class OSDFontTransparencyConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// The class holds no instance state, so this shared instance can serve every binding.
        /// </summary>
        public static OSDFontTransparencyConverter Instance { get; } = new OSDFontTransparencyConverter();

        // 데이터 값범위 정보로 이름 값은 얻는데 사용
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            // Unboxing works for a boxed int; any other type, such as a long or a string, throws
            // InvalidCastException.
            int? dataValue = (int?)value;

            if (dataValue == 0) return ConverterLocalization.L("Converter.DeviceSettingsConverters.TRANSPARENT");
            else if (dataValue == 16) return ConverterLocalization.L("Converter.DeviceSettingsConverters.TRANSLUCENT");
            else if (dataValue == 32) return ConverterLocalization.L("Converter.DeviceSettingsConverters.SUB_TRANSLUCENT");
            else if (dataValue == 48) return ConverterLocalization.L("Converter.DeviceSettingsConverters.OPAQUE");

            // Values between the steps end here; for example 24 gives empty text.
            return string.Empty;
        }

        // 이름을 데이터 키 값정보로 변환해서 얻는데 사용
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            // A value that is not a string throws InvalidCastException at this cast.
            string dataName = (string)value;
            if (dataName == ConverterLocalization.L("Converter.DeviceSettingsConverters.TRANSPARENT")) return 0;
            else if (dataName == ConverterLocalization.L("Converter.DeviceSettingsConverters.TRANSLUCENT")) return 16;
            else if (dataName == ConverterLocalization.L("Converter.DeviceSettingsConverters.SUB_TRANSLUCENT")) return 32;
            else if (dataName == ConverterLocalization.L("Converter.DeviceSettingsConverters.OPAQUE")) return 48;

            // -1 lies outside the four valid codes, so callers can tell an unmatched name from a
            // real setting.
            return -1;
        }

        // OSDFontTransparencyConverter.Instance 인스턴스가 가지고 있는 Convert(값이 1개) 메소드를 IMultiValueConverter 인터페이스의 Convert(값이 여러개) 메소드에
        // 호출해서 그 결과를 반환하는 방식으로 구현한다.
        public object Convert(IList<object?> values, Type targetType, object parameter, CultureInfo culture)
        {
            // With a null or empty list the result is null; with several values only values[0] is
            // converted and the rest are ignored.
            if (values == null || values.Count == 0) return null!;

            return Convert(values[0], targetType, parameter, culture);
        }

        // 여러 값의 역변환은 지원하지 않는다.
        public object ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return BindingOperations.DoNothing; // 바인딩 원본 값을 변경하지 않도록 한다.
        }
    }
