/*
 * Turns a collection of integer level codes into a collection of localized display names and back
 * again, for list-style bindings. Convert maps 0 to 3 to the NONE, LOW, MID and HIGH labels.
 * ConvertBack compares each incoming name with those same labels, fetched again at call time, so a
 * round trip only works while the same localization is in effect.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DrameTo.Converters;

/// <summary>
/// Holds no instance state, so the shared Instance can serve every binding.
/// </summary>
public class EncLevelItemsTypeToNameConverter : IValueConverter
    {
        // 기본 인스턴스
        public static EncLevelItemsTypeToNameConverter Instance { get; } = new EncLevelItemsTypeToNameConverter();

        // EncLevelItems 값을 Name 으로 변환
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null source gives a null target even though the return type is non-nullable.
            if (value == null) return null!;

            // The cast throws InvalidCastException for anything other than an
            // ObservableCollection<int?>, such as a List<int?>.
            var nameCollection = (ObservableCollection<int?>)value;
            // A new collection is built on every call, so later edits to the source collection do
            // not show up in it until the binding converts again.
            var dataNames = new ObservableCollection<string>();

            foreach (int? data in nameCollection)
            {
                // A null element or any code outside 0 to 3 falls to default and is skipped, so
                // the output can be shorter than the input; for example {0, 5, 2} gives two names,
                // NONE then MID. Duplicates are kept in input order.
                switch (data)
                {
                    case 0:
                        dataNames.Add(ConverterLocalization.L("Converter.StreamSettingsConverters.NONE"));
                        break;

                    case 1:
                        dataNames.Add(ConverterLocalization.L("Converter.StreamSettingsConverters.LOW"));
                        break;

                    case 2:
                        dataNames.Add(ConverterLocalization.L("Converter.StreamSettingsConverters.MID"));
                        break;

                    case 3:
                        dataNames.Add(ConverterLocalization.L("Converter.StreamSettingsConverters.HIGH"));
                        break;

                    default:
                        break;
                }
            }

            return dataNames;
        }

        // EncLevelItems 의 Name 값을 데이터 값으로 변환
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null!;

            var nameCollection = (ObservableCollection<string>)value;
            var dataNames = new ObservableCollection<int?>();

            foreach (string name in nameCollection)
            {
                if (name == ConverterLocalization.L("Converter.StreamSettingsConverters.NONE"))
                {
                    dataNames.Add(0);
                }
                else if (name == ConverterLocalization.L("Converter.StreamSettingsConverters.LOW"))
                {
                    dataNames.Add(1);
                }
                else if (name == ConverterLocalization.L("Converter.StreamSettingsConverters.MID"))
                {
                    dataNames.Add(2);
                }
                else if (name == ConverterLocalization.L("Converter.StreamSettingsConverters.HIGH"))
                {
                    dataNames.Add(3);
                }
            }

            return dataNames;
        }
    }
