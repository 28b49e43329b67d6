/*
 * Models a dynamic DNS configuration as a tree of observable objects: DDNSSettings holds one
 * ActiveDDNSSettings and one DDNSProvider, whose collection holds DDNSProviderItem entries. Each
 * private field marked ObservableProperty becomes a public property generated by the
 * CommunityToolkit source generator, so assignments raise PropertyChanged for listeners.
 * JsonProperty attributes map those properties to JSON keys, which are lowercase or snake_case on
 * the nested types. The nested FromJson methods parse a JSON fragment with the shared
 * CameraSettings.SerializerSettings and throw instead of returning null.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BeldaVo;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Buffers;


namespace BraneTia;

/// <summary>
/// <para>Attributes</para>
/// <list type="bullet">
///     <item>ActiveDdns: 
///         <list type="bullet">
///             <item>Enable</item>
///             <item>Provider</item>
///             <item>Accounts</item>
///             <item>DomainName</item>
///             <item>Password</item>
///             <item>NetCardName</item>
///         </list>
///     </item>
///     <item>DdnsProvider: 
///         <list type="bullet">
///             <item>ProviderList</item>
///         </list>
///     </item>
/// </list>
/// </summary>
public partial class DDNSSettings : ObservableObject
{
    #region Constructors

    /// <summary>
    /// <para>Set Default Values</para>
    /// <list type="bullet">
    ///     <item>ActiveDdns = new ActiveDDNSSettings()</item>
    ///     <item>DdnsProvider = new DDNSProvider()</item>
    /// </list>
    /// </summary>
    public DDNSSettings()
    {
        // Assigns through the generated properties rather than the fields, so both branches start
        // non-null and a new instance serialises with empty nested objects instead of nulls.
        ActiveDdns = new();
        DdnsProvider = new();
    }

    /// <summary>
    /// Stores the given instances by reference, without copying or null checks, so later edits to
    /// either argument are visible through this object.
    /// </summary>
    public DDNSSettings(ActiveDDNSSettings activeDdnsSettings, DDNSProvider ddnsProviderSettings)
    {
        ActiveDdns = activeDdnsSettings;
        DdnsProvider = ddnsProviderSettings;
    }
    #endregion

    #region Attributes
    /// <summary>
    /// The generator emits a public ActiveDdns property from this field, and JSON reads and writes
    /// it under the key ActiveDDNS.
    /// </summary>
    [ObservableProperty]
    [JsonProperty("ActiveDDNS")]
    private ActiveDDNSSettings activeDdns;

    /// <summary>
    /// The generator emits the public DdnsProvider property, which is serialised under the key
    /// DDNSProvider.
    /// </summary>
    [ObservableProperty]
    [JsonProperty("DDNSProvider")]
    private DDNSProvider ddnsProvider;


    #region Virtual Attributes
    #endregion

    #endregion


    #region Internal Class

    /// <summary>
    /// <para>Attributes</para>
    /// <list type="bullet">
    ///     <item>ActiveDdns: 
    ///         <list type="bullet">
    ///             <item>Enable</item>
    ///             <item>Provider</item>
    ///             <item>Accounts</item>
    ///             <item>DomainName</item>
    ///             <item>Password</item>
    ///             <item>NetCardName</item>
    ///         </list>
    ///     </item>
    /// </list>
    /// </summary>
    public partial class ActiveDDNSSettings : ObservableObject
    {
        #region Constructors

        /// <summary>
        /// <para>Set Default Values</para>
        /// <list type="bullet">
        ///     <item>Enable = false</item>
        ///     <item>Provider = 1</item>
        ///     <item>Accounts = string.Empty</item>
        ///     <item>DomainName = string.Empty</item>
        ///     <item>Password = string.Empty</item>
        ///     <item>NetCardName = string.Empty</item>
        /// </list>
        /// </summary>
        public ActiveDDNSSettings()
        {
            // Provider defaults to 1 while the strings start empty, never null, so bindings and
            // serialisation see empty text rather than missing values.
            Enable = false;
            Provider = 1;
            Accounts = string.Empty;
            DomainName = string.Empty;
            Password = string.Empty;
            NetCardName = string.Empty;
        }

        /// <summary>
        /// This is a field-by-field copy that yields a separate object; strings are immutable, so
        /// sharing them links nothing between the two. Passing null throws NullReferenceException.
        /// </summary>
        public ActiveDDNSSettings(ActiveDDNSSettings settings)
        {
            Enable = settings.Enable;
            Provider = settings.Provider;
            Accounts = settings.Accounts;
            DomainName = settings.DomainName;
            Password = settings.Password;
            NetCardName = settings.NetCardName;
        }

        public ActiveDDNSSettings(bool enable, int provider, string account, 
            string domainName, string password, string netCardName)
        {
            Enable = enable;
            Provider = provider;
            // The singular account parameter fills the plural Accounts property.
            Accounts = account;
            DomainName = domainName;
            Password = password;
            NetCardName = netCardName;
        }

        #endregion

        #region Attributes
        /// <summary>
        /// The generated Enable property is read and written under the lowercase JSON key enable.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("enable")]
        private bool enable;

        [ObservableProperty]
        [JsonProperty("provider")]
        private int provider;

        [ObservableProperty]
        [JsonProperty("accounts")]
        private string accounts;

        [ObservableProperty]
        [JsonProperty("domainname")]
        private string domainName;

        [ObservableProperty]
        [JsonProperty("password")]
        private string password;

        [ObservableProperty]
        [JsonProperty("netcardname")]
        private string netCardName;

        #region Virtual Attributes
        #endregion

        #endregion
        #region Camera Deserialisation Methods

        /// <summary>
        /// Json.NET returns null for the literal JSON null, and that is turned into a
        /// JsonSerializationException, so callers never receive null.
        /// </summary>
        public static ActiveDDNSSettings FromJson(string json) =>
            JsonConvert.DeserializeObject<ActiveDDNSSettings>(json, CameraSettings.SerializerSettings) ??
            throw new JsonSerializationException("Failed to deserialize ActiveDDNSSettings.");
        #endregion
    }

    #endregion
    #region Internal Class

    /// <summary>
    /// <para>Attributes</para>
    /// <list type="bullet">
    ///     <item>DdnsProvider: 
    ///         <list type="bullet">
    ///             <item>ProviderList</item>
    ///         </list>
    ///     </item>
    /// </list>
    /// </summary>
    public partial class DDNSProvider : ObservableObject
    {
        #region Constructors

        /// <summary>
        /// <para>Set Default Values</para>
        /// <list type="bullet">
        ///     <item>ProviderList = new()</item>
        /// </list>
        /// </summary>
        public DDNSProvider()
            => ProviderList = new();

        /// <summary>
        /// Shares the source's collection rather than copying it, so adding or removing items
        /// through one DDNSProvider changes the other.
        /// </summary>
        public DDNSProvider(DDNSProvider settings)
            => ProviderList = settings.ProviderList;

        public DDNSProvider(ObservableCollection<DDNSProviderItem> providerList)
            => ProviderList = providerList;
        #endregion

        #region Attributes
        /// <summary>
        /// Serialised under provider_list. The ObservableCollection raises CollectionChanged on add
        /// and remove, separately from the PropertyChanged raised when the whole collection is
        /// replaced.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("provider_list")]
        private ObservableCollection<DDNSProviderItem> providerList;

        #region Virtual Attributes
        #endregion

        #endregion
        #region Camera Deserialisation Methods

        /// <summary>
        /// Follows the same null-to-exception rule as ActiveDDNSSettings.FromJson and uses the same
        /// shared serializer settings.
        /// </summary>
        public static DDNSProvider FromJson(string json) =>
            JsonConvert.DeserializeObject<DDNSProvider>(json, CameraSettings.SerializerSettings) ??
            throw new JsonSerializationException("Failed to deserialize DDNSProvider.");
        #endregion
    }
    #endregion
    #region Internal Class

    /// <summary>
    /// <para>Attributes</para>
    /// <list type="bullet">
    ///     <item>ProviderId</item>
    ///     <item>ProviderName</item>
    ///     <item>HostName</item>
    /// </list>
    /// </summary>
    public partial class DDNSProviderItem : ObservableObject
    {
        #region Constructors

        /// <summary>
        /// <para>Set Default Values</para>
        /// <list type="bullet">
        ///     <item>ProviderId = 0</item>
        ///     <item>ProviderName = string.Empty</item>
        ///     <item>HostName = string.Empty</item>
        /// </list>
        /// </summary>
        public DDNSProviderItem()
        {
            // ProviderId 0 with empty strings describes a blank entry until it is filled from JSON
            // or built with the three-argument constructor.
            ProviderId = 0;
            ProviderName = string.Empty;
            HostName = string.Empty;
        }

        public DDNSProviderItem(int providerId, string providerName, string hostName)
        {
            ProviderId = providerId;
            ProviderName = providerName;
            HostName = hostName;
        }
        #endregion

        #region Attributes
        #region Virtual Attributes

        /// <summary>
        /// Generates the public ProviderId property, stored under the JSON key provider_id.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("provider_id")]
        private int providerId;

        [ObservableProperty]
        [JsonProperty("provider_name")]
        private string providerName;

        /// <summary>
        /// Generates the public HostName property, stored under the JSON key host_name.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("host_name")]
        private string hostName;

        #endregion

        #endregion
    }
    #endregion
}
