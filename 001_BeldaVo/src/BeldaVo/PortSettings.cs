/*
 * Holds a device's port numbers as observable properties and converts them to and from JSON.
 * Serialize writes each port once under its JsonProperty name, and FromJson reads that shape back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace BeldaVo;

public partial class PortSettings : ObservableObject
{
    /// <summary>
    /// Each JsonProperty sits on the private field, so Newtonsoft reads and writes the field under
    /// names such as "ControlPort".
    /// </summary>
    [ObservableProperty]
    [JsonProperty("ControlPort")]
    private int control;
    [ObservableProperty]
    [JsonProperty("TCPAVPort")]
    private int tcpav;
    [ObservableProperty]
    [JsonProperty("RTSPPort")]
    private int rtsp;
    [ObservableProperty]
    [JsonProperty("RTPPort")]
    private int rtp;
    [ObservableProperty]
    [JsonProperty("RTCPPort")]
    private int rtcp;
    [ObservableProperty]
    [JsonProperty("RegisterPort")]
    private int register;
    [ObservableProperty]
    [JsonProperty("HttpPort")]
    private int http;
    [ObservableProperty]
    [JsonProperty("ReservePort1")]
    private int reserve1;
    [ObservableProperty]
    [JsonProperty("ReservePort2")]
    private int reserve2;
    [ObservableProperty]
    [JsonProperty("ReservePort3")]
    private int reserve3;
    [ObservableProperty]
    [JsonProperty("ReservePort4")]
    private int reserve4;
    [ObservableProperty]
    [JsonProperty("SslControlPort")]
    private int sslControl;

    public string Serialize()
    {
        // The object holds both the attributed fields and the generated public properties, so each
        // port appears twice, e.g. "ControlPort":80 and "Control":80.
        var obj = JObject.FromObject(this);

        // These are the public property names, which are the duplicates to drop.
        string[] attrToRemove = [nameof(Control), nameof(Tcpav), nameof(Rtsp), nameof(Rtp), nameof(Rtcp), nameof(Register),
                                                nameof(Http), nameof(Reserve1), nameof(Reserve2), nameof(Reserve3), nameof(Reserve4),
                                                nameof(SslControl) ];
        // The list is built before any removal so the tree isn't changed while it is being
        // enumerated.
        obj.Descendants()
            .OfType<JProperty>()
            .ToList().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit)))
                     .ToList().ForEach(attr => attr.Remove());

        return JsonConvert.SerializeObject(obj);
    }

    public static PortSettings FromJson(string json)
    {
        // A null result, such as from the JSON literal null, becomes an exception, so callers
        // always get an instance.
        return JsonConvert.DeserializeObject<PortSettings>(json, CameraSettings.SerializerSettings) ?? throw new JsonSerializationException("Failed to deserialize PortSettings.");
    }
}
