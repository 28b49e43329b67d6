/*
 * Converts collections of mirror mode codes to localized names and back. Codes 0 to 3 stand for
 * the normal, horizontal, vertical and combined horizontal-and-vertical labels. Convert and
 * ConvertBack use the same four keys, so a round trip returns the original codes, but unknown or
 * null entries are lost. Each call allocates a new collection rather than editing the one passed
 * in.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

public class MirrorModeItemsConverter : IValueConverter
    {
        // 기본 인스턴스
        public static MirrorModeItemsConverter Instance { get; } = new MirrorModeItemsConverter();

        // MirrorModeItems 값을 Name 으로 변환
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            // The cast throws unless the bound value is an ObservableCollection<int?>.
            var nameCollection = (ObservableCollection<int?>)value;
            var dataNames = new ObservableCollection<string>();

            foreach (int? data in nameCollection)
            {
                // The if/else chain adds at most one name per element and keeps repeats; for
                // example {3, 0, 3} gives the combined label, then normal, then the combined label
                // again.
                if (data == 0)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.NORMAL"));
                }
                else if (data == 1)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.HORIZONTAL"));
                }
                else if (data == 2)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.VERTICAL"));
                }
                else if (data == 3)
                {
                    dataNames.Add(ConverterLocalization.L("Converter.SensorSettingsConverters.HORIZONTAL_VERTICAL"));
                }
            }

            return dataNames;
        }

        // MirrorModeItems 의 Name 값을 데이터 값으로 변환
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            var nameCollection = (ObservableCollection<string>)value;
            var dataNames = new ObservableCollection<int?>();

            // A null name is handled by string equality without throwing; it simply matches no
            // label.
            foreach (string name in nameCollection)
            {
                // Every label is looked up again through localization for each element, then
                // compared with case-sensitive ordinal equality.
                if (name == ConverterLocalization.L("Converter.SensorSettingsConverters.NORMAL"))
                {
                    dataNames.Add(0);
                }
                else if (name == ConverterLocalization.L("Converter.SensorSettingsConverters.HORIZONTAL"))
                {
                    dataNames.Add(1);
                }
                else if (name == ConverterLocalization.L("Converter.SensorSettingsConverters.VERTICAL"))
                {
                    dataNames.Add(2);
                }
                else if (name == ConverterLocalization.L("Converter.SensorSettingsConverters.HORIZONTAL_VERTICAL"))
                {
                    dataNames.Add(3);
                }
            }

            return dataNames;
        }
    }
