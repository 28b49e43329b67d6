/*
 * Converts a time of day stored as a number of minutes into a TimeSpan for a time control, and
 * back.
 */
using System;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters
{
    public class TimeZoneTimeOfDayConverter : IValueConverter
    {
        public static TimeZoneTimeOfDayConverter Instance { get; } = new TimeZoneTimeOfDayConverter();

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            int intItem = (int)value;
            // Example: 90 becomes 1 hour 30 minutes. No range check is made, so 1500 becomes a
            // span longer than one day.
            return TimeSpan.FromMinutes((double)intItem);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value == null) return null;

            TimeSpan? timeItem = (TimeSpan?)value;
            double? item = timeItem?.TotalMinutes;
            // The cast cuts TotalMinutes to a whole number, so 90.75 minutes gives 90 and any
            // seconds in the TimeSpan are lost.
            return (int)(item ?? 0);
        }
    }
}
