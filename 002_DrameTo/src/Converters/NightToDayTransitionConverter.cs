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

            int? dataValue = (int?)value;
            // The parameter must be boxed as an int; a string parameter from markup would make the
            // cast throw.
            int? maxValue = (int?)parameter;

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

            int? dataValue = (int?)value;
            int? maxValue = (int?)parameter;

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
