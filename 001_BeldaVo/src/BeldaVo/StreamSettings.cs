using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeldaVo;

public partial class StreamSettings : ObservableObject
{
    /// <summary>
    /// Gets or sets the data.
    /// </summary>
    [ObservableProperty]
    [JsonProperty("_data")]
    private StreamSettingsItem[] data = Array.Empty<StreamSettingsItem>();

    /// <summary>
    /// Constructor from JSON.
    /// </summary>
    /// <exception cref="JsonSerializationException"></exception>
    public static StreamSettings FromJson(string json)
    {
        // A JSON text of "null" deserializes to null, which is turned into an exception so callers
        // never receive a null StreamSettings.
        return JsonConvert.DeserializeObject<StreamSettings>(json, CameraSettings.SerializerSettings) 
            ?? throw new JsonSerializationException("Failed to deserialize StreamSettings.");
    }

    /// <summary>
    /// Represents the settings of a single video stream.
    /// </summary>
    public partial class StreamSettingsItem : ObservableObject
    {
        /// <summary>
        /// Gets or sets the chn.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("chn")]
        private int chn;

        /// <summary>
        /// Gets or sets the stream.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("stream")]
        private int stream;

        /// <summary>Gets or sets the width in pixels. </summary>
        [ObservableProperty]
        [JsonProperty("width")]
        private int width;

        /// <summary>Gets or sets the height in pixels.  </summary>
        [ObservableProperty]
        [JsonProperty("height")]
        private int height;

        /// <summary>Gets or sets the video codec. </summary>
        [ObservableProperty]
        [JsonProperty("v_enc")]
        private int vEnc;

        /// <summary>Gets or sets the framerate.  </summary>
        [ObservableProperty]
        [JsonProperty("fps")]
        private int fps;

        /// <summary>Gets or sets the stream bitrate. </summary>
        [ObservableProperty]
        [JsonProperty("bps")]
        private int bps;

        /// <summary> Gets or sets the Iframe </summary>
        [ObservableProperty]
        [JsonProperty("if_int")]
        private int? ifInt = null;

        /// <summary>Gets or sets the quality.</summary>
        [ObservableProperty]
        [JsonProperty("quality")]
        private int quality;

        /// <summary>Gets or sets the bit type.  </summary>
        [ObservableProperty]
        [JsonProperty("bit_type")]
        private int bitType;

        /// <summary>Gets or sets the H264 video coding level. </summary>
        [ObservableProperty]
        [JsonProperty("v_enc_level")]
        private int vEncLevel;

        /// <summary>Gets or sets the iUnit.  </summary>
        [ObservableProperty]
        [JsonProperty("i_unit")]
        private int iUnit;

        /// <summary>Gets or sets the audio coding type. </summary>
        [ObservableProperty]
        [JsonProperty("a_enc")]
        private int aEnc;

        /// <summary>Gets or sets the streamname.  </summary>
        [ObservableProperty]
        [JsonProperty("streamname")]
        private string streamname = String.Empty;

        #region Constructor

        /// <summary>
        /// Creates the settings of a single video stream.
        /// </summary>
        public StreamSettingsItem(
            int chn, 
            int stream, 
            int width, 
            int height, 
            int vEnc, 
            int fps, 
            int bps, 
            int ifInt, 
            int quality, 
            int bitType, 
            int vEncLevel, 
            int iUnit, 
            int aEnc, 
            string streamName)
        {
            // Values are set through the generated properties rather than the fields, so each
            // assignment raises the property-change notifications used by data binding.
            Chn = chn;
            Stream = stream;
            Width = width;
            Height = height;
            VEnc = vEnc;
            Fps = fps;
            Bps = bps;
            // The parameter is a non-nullable int, so an item built here always has IfInt set,
            // even though the field itself allows null.
            IfInt = ifInt;
            Quality = quality;
            BitType = bitType;
            VEncLevel = vEncLevel;
            IUnit = iUnit;
            AEnc = aEnc;
            Streamname = streamName;
        }

        #endregion //Constructor

        #region Methods

        /// <exception cref="JsonSerializationException"></exception>
        public static StreamSettingsItem FromJson(string json)
        {
            // Same rule as StreamSettings.FromJson: a null result throws instead of being
            // returned.
            return JsonConvert.DeserializeObject<StreamSettingsItem>(json, CameraSettings.SerializerSettings) 
                ?? throw new JsonSerializationException("Failed to deserialize StreamSettingsItem.");
        }

        /// <summary>
        /// Builds the JSON to send to the camera for this one stream, using the snake_case key
        /// names the camera reads.
        /// </summary>
        public string Serialize()
        {
            // JObject.FromObject picks up each value twice: once from the private field under its
            // JsonProperty name such as "chn", and once from the generated public property under
            // its C# name such as "Chn".
            var setting = JObject.FromObject(this);
            // These are the C# property names, so removing them leaves only the snake_case keys
            // taken from the fields. A newly added observable field needs its property name listed
            // here too, or it will be sent under both names.
            string[] attrToRemove = {
                nameof(Chn), 
                nameof(Stream), 
                nameof(Width), 
                nameof(Height), 
                nameof(VEnc), 
                nameof(Fps), 
                nameof(Bps),
                nameof(IfInt), 
                nameof(Quality), 
                nameof(BitType), 
                nameof(VEncLevel), 
                nameof(IUnit), 
                nameof(AEnc), 
                nameof(Streamname) 
            };

            // Names are compared case-sensitively, so "Chn" is dropped while "chn" stays. ToList
            // copies the matches first, because removing properties while still enumerating
            // Descendants would change the tree being walked.
            setting.Descendants().OfType<JProperty>().ToList().Where(m =>
                attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            return JsonConvert.SerializeObject(setting);
        }

        #endregion //Methods
    }

    /// <summary>
    /// Frame rates the stream settings screen sets by name.
    /// </summary>
    public enum FpsInterval
    {
        Fps12 = 12,
        Fps15 = 15,
        Fps60 = 60
    }

    /// <summary>
    /// I-frame intervals the stream settings screen sets by name; MJPEG has only 0.
    /// </summary>
    public enum IFrameInterval
    {
        IFrame0 = 0,
        IFrame30 = 30,
        IFrame60 = 60
    }
}
