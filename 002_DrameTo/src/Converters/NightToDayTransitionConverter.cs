using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

/// <summary>
/// Keeps a colour-correction table value below the maximum passed as the converter parameter; the
/// same clamp is applied in both directions.
/// </summary>
public class NightToDayTransitionConverter : IValueConverter
    {
        public static NightToDayTransitionConverter Instance { get; } = new NightToDayTransitionConverter();

        // ColorCorrection 탭 -> CC Table 값 -> NightToDayTransitionStep 값
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null) return null!;

            // A slider hands back a double and markup passes the maximum as a string.
            int? dataValue = System.Convert.ToInt32(value, culture);
            int? maxValue = System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);

            // Max 값 범위안에 세팅한다.
            if (dataValue < maxValue)
            {
                return dataValue;
            }
            else
            {
                // Values at or above the maximum become maximum - 1, so with a maximum of 8, both
                // 8 and 12 become 7. Values below the maximum, including negatives, pass through
                // unchanged.
                return maxValue! - 1;
            }
        }

        // ColorCorrection 탭 -> NightToDayTransitionStep 값 -> CC Table 값
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null) return null!;

            // A slider hands back a double and markup passes the maximum as a string.
            int? dataValue = System.Convert.ToInt32(value, culture);
            int? maxValue = System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);

            // Max 값 범위안에 세팅한다.
            if (dataValue < maxValue)
            {
                return dataValue;
            }
            else
            {
                return maxValue! - 1;
            }
        }
    }
