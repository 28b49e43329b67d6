using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DrameTo.Converters
{
    /// <summary>
    /// Converter to convert timezone type string to display name for month mode
    /// </summary>
    public class TimeZoneMonthConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects values[0] as the rule type string and values[1] as a bool that selects Chinese
        /// text; any other shape yields "N/A".
        /// </summary>
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            // A null or non-string first value, a non-bool second value or fewer than two values
            // all fall through to "N/A" rather than throwing.
            if (values.Count >= 2 && values[0] is string timeZoneName && values[1] is bool isChinese)
            {
                // Lower-casing makes matching case-insensitive, so "PRC", "Prc" and "prc" all give
                // the same label.
                switch (timeZoneName.ToLower())
                {
                    case "prc": // 中华人民共和国
                        return isChinese ? "中国日历" : "Chinese Calendar";
                    case "eur": // 欧洲
                        return isChinese ? "欧洲日历" : "European Calendar";
                    case "use": // 美国
                        return isChinese ? "美国日历" : "US Calendar";
                    default:
                        // Unknown codes are shown as received, in their original casing, so new
                        // device values stay visible without a code change.
                        return timeZoneName; // 默认显示原始值
                }
            }
            return "N/A";
        }
    }

    /// <summary>
    /// Converter to convert timezone type string to display name for week mode
    /// </summary>
    public class TimeZoneWeekConverter : IMultiValueConverter
    {
        /// <summary>
        /// Same input rules as the month converter; only the week-mode labels differ.
        /// </summary>
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            if (values.Count >= 2 && values[0] is string timeZoneName && values[1] is bool isChinese)
            {
                switch (timeZoneName.ToLower())
                {
                    case "prc": // 中华人民共和国
                        return isChinese ? "中国周历" : "Chinese Week Calendar";
                    case "eur": // 欧洲
                        return isChinese ? "欧洲周历" : "European Week Calendar";
                    case "use": // 美国
                        return isChinese ? "美国周历" : "US Week Calendar";
                    default:
                        return timeZoneName; // 默认显示原始值
                }
            }
            return "N/A";
        }
    }

    /// <summary>
    /// Converter to convert timezone type string to display name for day of week mode
    /// </summary>
    public class TimeZoneDayOfWeekConverter : IMultiValueConverter
    {
        /// <summary>
        /// Same input rules as the month converter; the labels join region and weekday with "+".
        /// </summary>
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            if (values.Count >= 2 && values[0] is string timeZoneName && values[1] is bool isChinese)
            {
                switch (timeZoneName.ToLower())
                {
                    case "prc": // 中华人民共和国
                        return isChinese ? "中国+星期" : "Chinese+Weekday";
                    case "eur": // 欧洲
                        return isChinese ? "欧洲+星期" : "European+Weekday";
                    case "use": // 美国
                        return isChinese ? "美国+星期" : "US+Weekday";
                    default:
                        return timeZoneName; // 默认显示原始值
                }
            }
            return "N/A";
        }
    }

    /// <summary>
    /// Converter to convert timezone type string to display name for time of day mode
    /// </summary>
    public class TimeZoneTimeOfDayConverter : IMultiValueConverter
    {
        /// <summary>
        /// Same input rules as the month converter; the labels join region and time of day with
        /// "+".
        /// </summary>
        public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            if (values.Count >= 2 && values[0] is string timeZoneName && values[1] is bool isChinese)
            {
                switch (timeZoneName.ToLower())
                {
                    case "prc": // 中华人民共和国
                        return isChinese ? "中国+时刻" : "Chinese+DateTime";
                    case "eur": // 欧洲
                        return isChinese ? "欧洲+时刻" : "European+DateTime";
                    case "use": // 美国
                        return isChinese ? "美国+时刻" : "US+DateTime";
                    default:
                        return timeZoneName; // 默认显示原始值
                }
            }
            return "N/A";
        }
    }
}
