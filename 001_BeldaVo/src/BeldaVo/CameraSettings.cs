/*
 * Groups general, stream and video-capability settings into one object read from and written to
 * JSON. It also owns the Newtonsoft serializer settings that the other settings classes pass when
 * deserializing. FromJson throws rather than returning null when the input yields no object.
 */
using Newtonsoft.Json;
using System.Globalization;

namespace BeldaVo;

public class CameraSettings
{
    [JsonProperty("general-settings")]
    private GeneralSettings generalSettings = new();
    public GeneralSettings GeneralSettings
    {
        get => generalSettings;
        set => generalSettings = value;
    }

    [JsonProperty("stream-settings")]
    private StreamSettings streamSettings = new();
    public StreamSettings StreamSettings
    {
        get => streamSettings;
        set => streamSettings = value;
    }

    [JsonProperty("video-capabilities")]
    private VideoCapabilities videoCapabilities = new();
    public VideoCapabilities VideoCapabilities
    {
        get => videoCapabilities;
        set => videoCapabilities = value;
    }

    /// <summary>
    /// Date parsing is off, so date-like strings stay plain strings. $-prefixed metadata keys are
    /// not read as type or reference markers.
    /// </summary>
    internal static JsonSerializerSettings SerializerSettings { get; } = new()
    {
        Converters =
        {
            new Newtonsoft.Json.Converters.IsoDateTimeConverter
            {
                DateTimeStyles = DateTimeStyles.AssumeUniversal
            }
        },
        DateParseHandling = DateParseHandling.None,
        MetadataPropertyHandling = MetadataPropertyHandling.Ignore
    };

    public static CameraSettings FromJson(string json)
    {
        return JsonConvert.DeserializeObject<CameraSettings>(json, SerializerSettings)
            ?? throw new JsonSerializationException("Failed to deserialize CameraSettings.");
    }

    public static string ToJson<T>(T value)
    {
        return JsonConvert.SerializeObject(value, SerializerSettings);
    }
}
