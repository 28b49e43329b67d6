using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BeldaVo;

namespace BraneTia;

public partial class DDNSSettings
{
    #region Camera Deserialisation Methods

    #endregion

    #region Serialisation Methods

    /// <summary>
    /// Serialises the current object and performs the following alterations:
    /// <list type="bullet">
    ///     <item>Removes all nested instances with keys: 
    ///             <list type="bullet">
    ///                 <item>ActiveDdns</item>
    ///                 <item>DdnsProvider</item>
    ///             </list>
    ///     </item>
    ///     <item>Removes all nested instances with keys: 
    ///             <list type="bullet">
    ///                 <item>Enable</item>
    ///                 <item>Provider</item>
    ///                 <item>Accounts</item>
    ///                 <item>DomainName</item>
    ///                 <item>Password</item>
    ///                 <item>NetCardName</item>
    ///             </list>
    ///     </item>
    ///     <item>Removes all nested instances with key: ProviderList</item>
    ///     <item>Removes all nested instances with keys: 
    ///             <list type="bullet">
    ///                 <item>ProviderId</item>
    ///                 <item>ProviderName</item>
    ///                 <item>HostName</item>
    ///             </list>
    ///     </item>
    /// </list>
    /// </summary>
    /// <returns> The altered object as a JSON string.</returns>
    public string Serialize()
    {
        // Reads the assigned object into a JSON object.
        var jsonObj = Newtonsoft.Json.Linq.JObject.FromObject(this);

        // Removes all duplicates/instances of the specified keys.
        var attrToRemove = new[] { "ActiveDdns", "DdnsProvider" };
        // The matches are copied with ToList before any Remove call, because removing a token
        // while Descendants is still enumerating the tree would break the enumeration.
        jsonObj.Descendants().OfType<Newtonsoft.Json.Linq.JProperty>().ToList()
            .Where<Newtonsoft.Json.Linq.JProperty>(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList()
            .ForEach(attr => attr.Remove());

        // Removes all sub-keys for "ActiveDDNS" object.
        attrToRemove = new[] { "Enable", "Provider", "Accounts", "DomainName", "Password", "NetCardName" };
        // Name matching here and in the filters below is case-sensitive and ordinal. Each list is
        // checked against the names JObject.FromObject writes, which come from the JsonProperty
        // attributes and not from the C# property names.
        jsonObj.Descendants().OfType<Newtonsoft.Json.Linq.JProperty>()
            .Where(attr => attr.Name.StartsWith("ActiveDDNS")).ToList()
            .Descendants<Newtonsoft.Json.Linq.JProperty>().OfType<Newtonsoft.Json.Linq.JProperty>().ToList()
            .Where<Newtonsoft.Json.Linq.JProperty>(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList()
            .ForEach(attr => attr.Remove());

        // Removes all sub-keys for "DDNSProvider" object.
        attrToRemove = new[] { "ProviderList" };
        // This chain repeats the descendant search and starts again from the root object, so it
        // still works after properties were removed in the steps above.
        jsonObj.Descendants().OfType<Newtonsoft.Json.Linq.JProperty>()
            .Where(attr => attr.Name.StartsWith("DDNSProvider")).ToList()
            .Descendants<Newtonsoft.Json.Linq.JProperty>().OfType<Newtonsoft.Json.Linq.JProperty>().ToList()
            .Where<Newtonsoft.Json.Linq.JProperty>(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList()
            .ForEach(attr => attr.Remove());

        // Removes all sub-keys for "ProviderList" object.
        attrToRemove = new[] { "ProviderId", "ProviderName", "HostName" };
        // The search narrows in three levels: the DDNSProvider property, then its provider_list
        // property, then every property nested under that list's items. Only names in the list are
        // removed, and the other keys of each item stay.
        jsonObj.Descendants().OfType<Newtonsoft.Json.Linq.JProperty>()
            .Where(attr => attr.Name.StartsWith("DDNSProvider")).ToList()
            .Descendants<Newtonsoft.Json.Linq.JProperty>().OfType<Newtonsoft.Json.Linq.JProperty>()
            .Where(attr => attr.Name.StartsWith("provider_list")).ToList()
            .Descendants<Newtonsoft.Json.Linq.JProperty>().OfType<Newtonsoft.Json.Linq.JProperty>().ToList()
            .Where<Newtonsoft.Json.Linq.JProperty>(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList()
            .ForEach(attr => attr.Remove());

        // Returns the serialized JSON object.
        return Newtonsoft.Json.JsonConvert.SerializeObject(jsonObj);
    }
    #endregion
}
