/*
 * Carries log-export query parameters read from JSON, with DevId and ChnId bound to the DeviceId
 * and ChannelId keys. Keys absent from the input keep empty strings or zero.
 */
using Newtonsoft.Json;
using BeldaVo;

namespace BraneTia;

public class ExportLogsSettings
{
    [JsonProperty("DeviceId")]
    public string DevId { get; set; } = string.Empty;

    [JsonProperty("ChannelId")]
    public int ChnId { get; set; }

    /// <summary>
    /// Kept as text: the shared settings turn off date parsing, so a timestamp stays exactly as
    /// written.
    /// </summary>
    [JsonProperty("BeginTime")]
    public string BeginTime { get; set; } = string.Empty;

    [JsonProperty("EndTime")]
    public string EndTime { get; set; } = string.Empty;

    [JsonProperty("SelectMode")]
    public int SelectMode { get; set; }

    [JsonProperty("RecordMode")]
    public int RecordMode { get; set; }

    [JsonProperty("MajorType")]
    public int MajorType { get; set; }

    [JsonProperty("MinorType")]
    public int MinorType { get; set; }

    [JsonProperty("Precision")]
    public int Precision { get; set; }

    [JsonProperty("RecordSegmentInterval")]
    public int RecordSegmentInterval { get; set; }

    [JsonProperty("Type")]
    public int Type { get; set; }

    /// <summary>
    /// Throws instead of returning null, for example on the literal null.
    /// </summary>
    public static ExportLogsSettings FromJson(string json)
    {
        return JsonConvert.DeserializeObject<ExportLogsSettings>(json, CameraSettings.SerializerSettings) 
               ?? throw new JsonSerializationException("Failed to deserialize ExportLogsSettings.");
    }
}
