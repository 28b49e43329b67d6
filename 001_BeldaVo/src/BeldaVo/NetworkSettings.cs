/*
 * Holds a camera's network configuration as an array of observable items, reads it from JSON with
 * the shared camera serializer settings, and writes it back as a JSON string. The address fields
 * of each item are validated when they are set, using the nested IPv4 and subnet mask attributes.
 * Serialize converts the whole object with default settings, then strips the PascalCase property
 * names from the token tree before writing the string.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BeldaVo;

/// <summary>
///     Represents the network settings of a camera.
/// </summary>
public partial class NetworkSettings : ObservableValidator
{
    /// <summary>
    ///     A nested array containing network config parameters.
    /// </summary>
    [ObservableProperty]
    [JsonProperty("data")]
    private NetworkSettingsItem[] data = [];
    
    /// <summary>
    ///     Deserialize a JSON string into a NetworkSettings object.
    /// </summary>
    /// <param name="json">A JSON string representing a NetworkSettings.</param>
    /// <returns></returns>
    public static NetworkSettings FromJson(string json)
    {
        // A JSON literal null deserializes to null, and that is turned into an exception here, so
        // callers never receive a null object.
        return JsonConvert.DeserializeObject<NetworkSettings>(json, CameraSettings.SerializerSettings)
               ?? throw new JsonSerializationException("Failed to deserialize NetworkSettings.");
    }
    
    /// <summary>
    ///     Serialize the NetworkSettings object into a JSON string.
    /// </summary>
    /// <returns></returns>
    public string Serialize()
    {
        // Uses the default serializer rather than CameraSettings.SerializerSettings, so key names
        // come straight from member names and JsonProperty attributes.
        JObject json = JObject.FromObject(this);
        
        // If the Data property exists, remove it as it shouldn't be sent to the camera.
        json["Data"]?.Parent?.Remove();

        // The match is case-sensitive: "Ip" is removed, but "ip", the name set by the JsonProperty
        // attribute, stays.
        string[] attrToRemove = ["Ip", "Dhcp", "Netmask", "Gw", "Dns1", "Dns2", "Netid", "Worktype", "Ipproto"];
        // The second ToList collects every match before any removal, so the tree is not changed
        // while Descendants is still walking it. Because Data was removed first, its nested items
        // are no longer visited.
        json.Descendants()
            .OfType<JProperty>()
            .ToList()
            .Where(m => attrToRemove.Any(crit => m.Name.Equals(crit)))
            .ToList()
            .ForEach(attr => attr.Remove());
        
        // Called with no formatting argument, so the result is compact single-line JSON.
        return JsonConvert.SerializeObject(json);
    }

    /// <summary>
    ///     Represents an element in the Data array.
    /// </summary>
    public partial class NetworkSettingsItem : ObservableValidator
    {
        /// <summary>
        /// With NotifyDataErrorInfo, the generated setter checks each new value against Required
        /// and ValidIPv4.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("ip")]
        [NotifyDataErrorInfo]
        [Required(ErrorMessage = "IP Address field is required.")]
        [ValidIPv4]
        private string ip = string.Empty;

        /// <summary>
        /// Has no validation attributes, so a change only raises property notifications.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("dhcp")]
        private bool dhcp;

        /// <summary>
        /// Uses ValidSubnetMask instead of ValidIPv4, which also rejects non-contiguous masks.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("netmask")]
        [NotifyDataErrorInfo] 
        [Required(ErrorMessage = "Subnet Mask field is required.")]
        [ValidSubnetMask]
        private string netmask = string.Empty;

        [ObservableProperty]
        [JsonProperty("gw")]
        [NotifyDataErrorInfo]
        [Required(ErrorMessage = "Gateway field is required.")]
        [ValidIPv4]
        private string gw = string.Empty;

        [ObservableProperty]
        [JsonProperty("dns1")]
        [NotifyDataErrorInfo]
        [Required(ErrorMessage = "DNS1 field is required.")]
        [ValidIPv4]
        private string dns1 = string.Empty;
        
        [ObservableProperty]
        [JsonProperty("dns2")]
        [NotifyDataErrorInfo]
        [Required(ErrorMessage = "DNS2 field is required.")]
        [ValidIPv4]
        private string dns2 = string.Empty;

        [ObservableProperty]
        [JsonProperty("netid")]
        private int netid;

        [ObservableProperty]
        [JsonProperty("worktype")]
        private int worktype;

        [ObservableProperty]
        [JsonProperty("ipproto")]
        private string ipproto = string.Empty;
        
        /// <summary>
        ///     Deserialize a JSON string into a NetworkSettingsItem object.
        /// </summary>
        /// <param name="json">A JSON string representing a NetworkSettingsItem.</param>
        /// <returns></returns>
        public static NetworkSettingsItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<NetworkSettingsItem>(json, CameraSettings.SerializerSettings)
                   ?? throw new JsonSerializationException("Failed to deserialize NetworkSettingsItem.");
        }
    }
    
    public sealed class ValidIPv4Attribute() : ValidationAttribute
    {
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            string? ip = (string?)value;
            // Null, empty and whitespace-only values fail before the regex runs.
            if (string.IsNullOrWhiteSpace(ip))
                return new ValidationResult("Invalid IP Address.");
            
            Regex regex = new Regex(@"^(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
            
            if (regex.IsMatch(ip))
                return ValidationResult.Success;

            return new ValidationResult("Invalid IP Address.");
        }
    }
    
    public sealed class ValidSubnetMaskAttribute() : ValidationAttribute
    {
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            string? subnetMask = (string?)value;
            if (string.IsNullOrWhiteSpace(subnetMask))
                return new ValidationResult("Invalid Subnet Mask.");

            // These are the values allowed for the one octet where the mask ends; "0+" accepts "0"
            // or "000".
            string valueSetB = "(255|254|252|248|240|224|192|128|0+)";
            string valueSetA = @"(255\.)";
            Regex regex = new Regex($@"^(({valueSetA}{{3}}{valueSetB})|({valueSetA}{{2}}{valueSetB}\.0+)|({valueSetA}{valueSetB}(\.0+){{2}})|({valueSetB}(\.0+){{3}}))$");
            
            if (regex.IsMatch(subnetMask))
                return ValidationResult.Success;

            return new ValidationResult("Invalid Subnet Mask.");
        }
    }
}
