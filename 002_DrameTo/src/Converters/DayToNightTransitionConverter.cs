using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Keeps a value strictly above the bound passed as the parameter.
    /// </summary>
    public class DayToNightTransitionConverter : IValueConverter
    {
        public static DayToNightTransitionConverter Instance { get; } = new DayToNightTransitionConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }

            // A slider hands back a double and markup passes the bound as a string.
            int? currentValue = System.Convert.ToInt32(value, culture);
            int? lastValue = System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);

            // Example: value 5 with bound 3 gives 5. Value 2 with bound 3 gives 4. ConvertBack
            // applies the same rule.
            return currentValue > lastValue ? currentValue : lastValue + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
            {
                return null;
            }

            // A slider hands back a double and markup passes the bound as a string.
            int? currentValue = System.Convert.ToInt32(value, culture);
            int? lastValue = System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);

            return currentValue > lastValue ? currentValue : lastValue + 1;
        }
    }
}
