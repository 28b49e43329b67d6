/*
 * Gives the converters one short call for looking up localized strings by key.
 */
using DrameTo.Localization;

namespace DrameTo.Converters
{
    internal static class ConverterLocalization
    {
        public static string L(string key) => LocalizationManager.Instance[key];
    }
}
