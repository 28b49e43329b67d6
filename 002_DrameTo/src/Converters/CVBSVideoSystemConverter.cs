using System;
using System.Globalization;
using Avalonia.Data.Converters;
using DrameTo.Localization;

namespace DrameTo.Converters
{
    /// <summary>
    /// Converter to convert CVBS video system type string to display name
    /// </summary>
    public class CVBSVideoSystemConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] is the analog standard string and values[1] a bool choosing Chinese text;
        /// anything else yields "N/A".
        /// </summary>
        public object? Convert(System.Collections.Generic.IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
        {
            if (values.Count >= 2 && values[0] is string cvbsName && values[1] is bool isChinese)
            {
                // Matching ignores case, so "PAL" and "pal" both map to the 25fps label.
                switch (cvbsName.ToLower())
                {
                    case "ntsc":
                        return isChinese ? "NTSC制(30fps)" : "NTSC(30fps)";
                    case "pal":
                        return isChinese ? "PAL制(25fps)" : "PAL(25fps)";
                    default:
                        // Unrecognised standards pass through unchanged.
                        return cvbsName; // 默认显示原始值
                }
            }
            return "N/A";
        }
    }
}
