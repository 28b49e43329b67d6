/*
 * Holds one process-wide culture and looks up localized strings by key for markup bindings. The
 * constructor starts from the resource class culture, or the UI culture when that is null.
 * ChangeCulture writes the new culture into the resource class first and then into CurrentCulture.
 * The CurrentCulture setter raises change events for the property, the indexer names and the empty
 * name, so every binding that uses the indexer reads its string again.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace DrameTo.Localization
{
    /// <summary>
    /// Singleton that centralises culture handling.
    /// </summary>
    public sealed class LocalizationManager : INotifyPropertyChanged
    {
        /// <summary>
        /// Lazy creates the single instance on the first read of Instance, and the default Lazy
        /// mode runs the factory only once even when threads race.
        /// </summary>
        private static readonly Lazy<LocalizationManager> InstanceHolder =
            new(() => new LocalizationManager());

        private CultureInfo currentCulture = CultureInfo.InvariantCulture;

        private LocalizationManager()
        {
            // Takes the resource class culture if one is set, otherwise the current UI culture. No
            // handler can be attached yet, so no change event here reaches a subscriber.
            CurrentCulture = DrameTo.Resources.Resources.Culture ?? CultureInfo.CurrentUICulture;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Static accessor: LocalizationManager.Instance</summary>
        public static LocalizationManager Instance => InstanceHolder.Value;

        public CultureInfo CurrentCulture
        {
            get => currentCulture;
            private set
            {
                // Setting an equal culture raises no events, so bindings do not refresh.
                if (Equals(currentCulture, value))
                {
                    return;
                }

                currentCulture = value;
                OnPropertyChanged(nameof(CurrentCulture));
                // "Item" and "Item[]" are the names that indexer bindings such as [KEY] listen
                // for.
                OnPropertyChanged("Item");
                OnPropertyChanged("Item[]");
                OnPropertyChanged(string.Empty); // notify bindings to refresh
            }
        }

        /// <summary>String indexer so markup can do [KeyName]</summary>
        public string this[string key]
        {
            get
            {
                if (string.IsNullOrWhiteSpace(key))
                {
                    return string.Empty;
                }

                // Culture-aware lookup (returns inline fallback if missing)
                string? value = DrameTo.Resources.Resources.ResourceManager.GetString(key, DrameTo.Resources.Resources.Culture);
                // The lookup reads the resource class culture, which ChangeCulture keeps equal to
                // CurrentCulture. A missing key comes back marked, so "GREETING" gives
                // "!GREETING!".
                return value ?? $"!{key}!";
            }
        }

        /// <summary>Switch language at runtime.</summary>
        public void ChangeCulture(CultureInfo culture)
        {
            if (culture is null)
            {
                throw new ArgumentNullException(nameof(culture));
            }

            // The resource culture is set before CurrentCulture raises its events, so bindings
            // that refresh on them already get strings in the new language.
            DrameTo.Resources.Resources.Culture = culture;
            CurrentCulture = culture;
        }

        private void OnPropertyChanged(string propertyName)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
