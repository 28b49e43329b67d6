using Newtonsoft.Json;
using BeldaVo;

namespace BraneTia;

/// <summary>
/// <para>Attributes</para>
/// <list type="bullet">
///     <item>VideoSystem</item>
///     <item>Frequency</item>
/// </list>
/// </summary>
public class CVBSSettings
{
    #region Constructors

    /// <summary>
    /// <para>Set Default Values</para>
    /// <list type="bullet">
    ///     <item>VideoSystem = 0</item>
    ///     <item>Frequency = 60</item>
    /// </list>
    /// </summary>
    public CVBSSettings()
    {
        // Newtonsoft runs this constructor before applying the JSON, so a key missing from the
        // camera's reply leaves these defaults in place.
        VideoSystem = 0;
        Frequency = 60;
    }

    #endregion

    #region Attributes

    [JsonProperty("VideoSystemId")]
    public int VideoSystem { get; set; }

    [JsonProperty("Frequency")]
    public int Frequency { get; set; }

    #endregion

    #region Camera Deserialisation Methods

    /// <summary>
    /// DeserializeObject returns null for the input "null"; that case throws instead, so callers
    /// never receive a null object.
    /// </summary>
    public static CVBSSettings FromJson(string json) => 
        JsonConvert.DeserializeObject<CVBSSettings>(json, CameraSettings.SerializerSettings) ?? 
        throw new JsonSerializationException("Failed to deserialize CVBSSettings.");
    #endregion

    /// <summary>
    /// The VideoSystemId codes.
    /// </summary>
    public enum VideoSystemEnum
    {
        NTSC = 0,
        PAL = 1
    }
}
