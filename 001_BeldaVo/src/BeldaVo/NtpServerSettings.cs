using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Collections.Generic;

namespace BeldaVo;

/// <summary>
///     Represents the NtpServer settings of a camera.
/// </summary>
public partial class NtpServerSettings : ObservableObject
{
    [ObservableProperty]
    [JsonProperty("enable")]
    private bool enable;
    
    [ObservableProperty]
    [JsonProperty("ip")]
    private string ip = string.Empty;
    
    [ObservableProperty]
    [JsonProperty("port")]
    private int port;
    
    [ObservableProperty]
    [JsonProperty("time")]
    private int time;
    
    [ObservableProperty]
    [JsonProperty("proto_ver")]
    private int protoVer;
    
    /// <summary>
    ///     Serialize the NtpServerSettings object into a JSON string.
    /// </summary>
    /// <returns></returns>
    public string Serialize()
    {
        // FromObject is called without the shared serializer settings, so properties appear under
        // their C# names.
        JObject json = JObject.FromObject(this);
        
        // All five names are stripped, so only properties outside this list remain in the result.
        // Matching is exact and case-sensitive.
        string[] attrToRemove = ["Enable", "Ip", "Port", "Time", "ProtoVer"];
        // The list is materialized before removal so the Descendants enumeration is not
        // invalidated.
        json.Descendants()
            .OfType<JProperty>()
            .ToList()
            .Where(m => attrToRemove.Any(crit => m.Name.Equals(crit)))
            .ToList()
            .ForEach(attr => attr.Remove());
        
        return JsonConvert.SerializeObject(json);
    }
    
    /// <summary>
    ///     Deserialize a JSON string into a NtpServerSettings object.
    /// </summary>
    /// <param name="json">A JSON string representing a NtpServerSettings.</param>
    /// <returns></returns>
    public static NtpServerSettings FromJson(string json)
    {
        // A literal JSON null yields null, which is turned into an exception so callers never
        // receive null.
        return JsonConvert.DeserializeObject<NtpServerSettings>(json, CameraSettings.SerializerSettings)
               ?? throw new JsonSerializationException("Failed to deserialize NtpServerSettings.");
    }
}
