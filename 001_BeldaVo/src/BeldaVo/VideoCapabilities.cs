using Newtonsoft.Json;

/// <summary>
/// Provides methods to query the video capabilities of the camera (may be across multiple channels).
/// </summary>
namespace BeldaVo  // Keep a wrapper namespace for isolation purposes.
{
    /// <summary>
    /// Contains the video capabilities settings in detail.
    /// </summary>
    public class VideoCapabilities
    {
        /// <summary>
        /// Deserializes a JSON string to an VideoCapabilities object.
        /// </summary>
        public static VideoCapabilities FromJson(string json)
        {
            // Parses the camera's capability JSON into the nested model using the shared
            // CameraSettings.SerializerSettings. A JSON "null" becomes an exception instead of a
            // null result, and malformed text fails inside Newtonsoft.Json. When an array or
            // object key is missing from the input, the initializer's value stays in place: an
            // empty array or a new RoiCapData. Callers can therefore loop over VideoCapList,
            // BaseStreamList and SvcStreamCapList without null checks in that case. A zero-length
            // array means the camera reported nothing, not that parsing failed. Numeric fields
            // that are missing stay at 0, so a MaxFps or MaxBps of 0 cannot be told apart from an
            // omitted value. Size, SrcStreamId and Divisor are strings here, so a camera must send
            // them as JSON strings, or as values the serializer can convert to strings. Only this
            // type has a FromJson entry point in this file. The nested types are filled through
            // this single call, not parsed on their own.
            return JsonConvert.DeserializeObject<VideoCapabilities>(json, CameraSettings.SerializerSettings)
                ?? throw new JsonSerializationException("Failed to deserialize VideoCapabilities.");
        }

        /// <summary>
        /// List of video capabilities in each channel.
        /// [Gettable]
        /// </summary>
        [JsonProperty(PropertyName = "video_cap_list")]
        public VideoCapListData[] VideoCapList { get; set; } = [];

        /// <summary>
        /// Represents the video capability in a particular channel.
        /// </summary>
        public class VideoCapListData
        {
            /// <summary>
            /// Represents the channel id. 
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "channel_id")]
            public int ChannelId { get; set; }

            /// <summary>
            /// Represents the ROI capability. 
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "roi_cap")]
            public RoiCapData RoiCap { get; set; } = new();

            /// <summary>
            /// Represents the list of basic video capabilities. 
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "base_stream_list")]
            public BaseStreamListData[] BaseStreamList { get; set; } = [];

            /// <summary>
            /// Represents the list of SVC capabilities.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "svc_stream_cap_list")]
            public SvcStreamCapListData[] SvcStreamCapList { get; set; } = [];
        }

        /// <summary>
        /// Represents the basic stream list.
        /// </summary>
        public class BaseStreamListData
        {
            /// <summary>
            /// Primary (0 for main stream, 1 for sub-stream 1, 2 for sub-stream 2, 3 for sub-stream 3, 4 for sub-stream 4)
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "stream_id")]
            public int StreamId { get; set; }
            
            /// <summary>
            /// Enumerates the encoder param.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "encoder_param")]
            public VideoCapabilitiesElementData[] VideoCapabilities { get; set; } = [];
        }

        /// <summary>
        /// Represents a particular video encoding capability.
        /// </summary>
        public class VideoCapabilitiesElementData
        {
            /// <summary>
            /// Encoding type (26 for H.264, 83 for HEVC)
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "en_type")]
            public int EnType { get; set; }
            
            /// <summary>
            /// Friendly name for encoding format.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "en_name")]
            public string EnName { get; set; } = string.Empty;
            
            /// <summary>
            /// List of encoding levels for 1 == EN_TYPE_H265.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "encode_level_list")]
            public EncodeLevelListData[] EncodeLevelList { get; set; } = [];
            
            /// <summary>
            /// List of supported encoding resolutions, framerates, bitrates, qualities and I-frame intervals.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "base_cap")]
            public BaseCapData[] BaseCap { get; set; } = [];
        }

        /// <summary>
        /// Represents the supported resolution/framerate/Bitrate/quality/intervals for a particular video stream.
        /// </summary>
        public class BaseCapData
        {
            /// <summary>
            /// Video ratio width.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "width")]
            public int Width { get; set; }
            
            /// <summary>
            /// Video ratio height.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "height")]
            public int Height { get; set; }
            
            /// <summary>
            /// Resolution, 16~8
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "size")]
            public string Size { get; set; } = string.Empty;
            
            /// <summary>
            /// Max frame rate.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "max_fps")]
            public int MaxFps { get; set; }
            
            /// <summary>
            /// Min frame rate.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "min_fps")]
            public int MinFps { get; set; }
            
            /// <summary>
            /// Max bitrate.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "max_bps")]
            public int MaxBps { get; set; }
            
            /// <summary>
            /// Min bitrate.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "min_bps")]
            public int MinBps { get; set; }
            
            /// <summary>
            /// Max quality.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "max_qul")]
            public int MaxQul { get; set; }
            
            /// <summary>
            /// Min quality.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "min_qul")]
            public int MinQul { get; set; }
            
            /// <summary>
            /// Max I-frame interval.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "max_inval")]
            public int MaxInval { get; set; }
            
            /// <summary>
            /// Min I-frame interval.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "min_inval")]
            public int MinInval { get; set; }
        }
        
        /// <summary>
        /// Represents the supported encoder level.
        /// </summary>
        public class EncodeLevelListData
        {
            /// <summary>
            /// Encoding level:
            /// {0,"Base"},
            /// {1,"Main"},
            /// {1,"Mainstillpicture"},
            /// {2,"Main10"},
            /// </summary>
            [JsonProperty(PropertyName = "encoder_level")]
            public int EncoderLevel { get; set; }
        }

        /// <summary>
        /// Represents the supported the Region of Interest (Roi) capabilities.
        /// </summary>
        public  class RoiCapData
        {
            /// <summary>
            /// Indicates whether region of interest is supported or not? 0 = Not supported. 1 = Supported.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "support_enable")]
            public int SupportEnable { get; set; }
            
            /// <summary>
            /// Max number.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "max_num")]
            public int MaxNum { get; set; }
            
            /// <summary>
            /// Full scale max range.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "max_scale")]
            public int MaxScale { get; set; }
            
            /// <summary>
            /// Max level.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "max_level")]
            public int MaxLevel { get; set; }

            /// <summary>
            /// Examine the RoiLevelQpListData class.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "roi_level_qp_list")]
            public RoiLevelQpListData[] RoiLevelQpList { get; set; } = [];
        }

        /// <summary>
        /// Presents a particular combination of level and QP for ROI.
        /// </summary>
        public class RoiLevelQpListData
        {
            /// <summary>
            /// Level.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "level")]
            public int Level { get; set; }
            
            /// <summary>
            /// QP.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "qp")]
            public int Qp { get; set; }
        }

        /// <summary>
        /// Represents the supported SVC list.
        /// </summary>
        public class SvcStreamCapListData
        {
            /// <summary>
            /// Stream id.
            /// </summary>
            [JsonProperty(PropertyName = "stream_id")]
            public int StreamId { get; set; }
            
            /// <summary>
            /// Source stream id.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "src_stream_id")]
            public string SrcStreamId { get; set; } = string.Empty;
            
            /// <summary>
            /// Supported divisor function.
            /// [Gettable]
            /// </summary>
            [JsonProperty(PropertyName = "divisor")]
            public string Divisor { get; set; } = string.Empty;
        }

        /// <summary>
        /// The encoder_level codes of the capabilities: MJPEG lists 0, H.265 lists 2.
        /// </summary>
        public enum EncoderLevelDataType
        {
            BaselineLevel = 0,
            MainLevel = 1,
            HighLevel = 2
        }
    }
}
