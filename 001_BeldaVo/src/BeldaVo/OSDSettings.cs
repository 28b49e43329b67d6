/*
 * Models a camera's on-screen display configuration as a plain object tree filled from JSON
 * through the shared camera serializer settings. One user parameter block holds the global text
 * settings (time format, transparency, normal and inverse font colours) and a list of canvases,
 * and each canvas has an area rectangle and its own list of text items. The JsonProperty
 * attributes hold the camera's key names, several of which differ from the C# names. Nested
 * objects and lists start out non-null, so they can be read even when the JSON omits them.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeldaVo;

/// <summary>
///     Represents the OSD settings of a camera.
/// </summary>
public class OSDSettings
{
    [JsonProperty("OSDUserParam")]
    public OsdUserParamData OsdUserParam { get; set; } = new OsdUserParamData();
    
    /// <summary>
    ///     Deserialize a JSON string into a OSDSettings object.
    /// </summary>
    /// <param name="json">A JSON string representing a OSDSettings.</param>
    /// <returns></returns>
    public static OSDSettings FromJson(string json)
    {
        // A null result, such as from the JSON literal null, becomes an exception instead of a
        // null return.
        return JsonConvert.DeserializeObject<OSDSettings>(json, CameraSettings.SerializerSettings)
               ?? throw new JsonSerializationException("Failed to deserialize OSDSettings.");
    }
    
    public class OsdUserParamData
    {
        [JsonProperty("CameraId")]
        public int CameraId { get; set; }

        [JsonProperty("OSDGlobalParam")]
        public OsdGlobalParam OsdGlobalParam { get; set; } = new OsdGlobalParam();

        [JsonProperty("CanvasProperList")]
        public List<CanvasProperList> CanvasProperList { get; set; } = new List<CanvasProperList>();
    }

    public class CanvasProperList
    {
        /// <summary>
        /// The attribute keeps the camera key "FrontWidth" while the property is named FontWidth,
        /// so the attribute string must stay as it is for the value to bind.
        /// </summary>
        [JsonProperty("FrontWidth")]
        public int FontWidth { get; set; }

        [JsonProperty("FrontHeight")]
        public int FontHeight { get; set; }

        /// <summary>
        /// Holds a FontAlignment code as a plain int: 0 for left, 1 for right.
        /// </summary>
        [JsonProperty("AlignMode")]
        public int AlignMode { get; set; }

        [JsonProperty("AreaID")]
        public int AreaId { get; set; }

        [JsonProperty("AreaParam")]
        public AreaParam AreaParam { get; set; } = new AreaParam();

        [JsonProperty("OSDInfoList")]
        public List<OsdInfoList> OsdInfoList { get; set; } = new List<OsdInfoList>();
    }

    public class AreaParam
    {
        /// <summary>
        /// TopX and TopY accept fractional values, while Width and Height accept only whole
        /// numbers.
        /// </summary>
        [JsonProperty("TopX")]
        public double TopX { get; set; }

        [JsonProperty("TopY")]
        public double TopY { get; set; }

        [JsonProperty("Width")]
        public int Width { get; set; }

        [JsonProperty("Height")]
        public int Height { get; set; }
    }

    public class OsdInfoList
    {
        /// <summary>
        /// Newtonsoft uses this public parameterless constructor when deserializing. A parsed item
        /// therefore starts as area 1, type 5 (OSDInfoType.Custom), disabled and with empty text,
        /// and any JSON keys present then overwrite those values.
        /// </summary>
        public OsdInfoList()
        {
            AreaId = 1;
            ArrowId = 0;
            Type = 5;
            EnableFlag = false;
            ShowMode = 0;
            Info = string.Empty;
        }
        
        /// <summary>
        /// Type is a plain int, so an OSDInfoType value needs a cast; ArrowId is always 0.
        /// </summary>
        public OsdInfoList(int areaId, int type, bool enableFlag, int showMode, string text)
        {
            AreaId = areaId;
            ArrowId = 0;
            Type = type;
            EnableFlag = enableFlag;
            ShowMode = showMode;
            Info = text;
        }

        [JsonProperty("AreaID")]
        public int AreaId { get; set; }

        [JsonProperty("ArrowID")]
        public int ArrowId { get; set; }

        [JsonProperty("Type")]
        public int Type { get; set; }

        [JsonProperty("EnableFlag")]
        public bool EnableFlag { get; set; }

        [JsonProperty("ShowMode")]
        public int ShowMode { get; set; }

        [JsonProperty("Info")]
        public string Info { get; set; } = string.Empty;
    }

    public class OsdGlobalParam
    {
        [JsonProperty("TimeFormatID")]
        public int TimeFormatId { get; set; }

        /// <summary>
        /// The camera key "OSDFontAlpha" is exposed under the name OsdFontTransparency.
        /// </summary>
        [JsonProperty("OSDFontAlpha")]
        public int OsdFontTransparency { get; set; }

        [JsonProperty("InverseFlag")]
        public bool InverseFlag { get; set; }

        [JsonProperty("ChannelId")]
        public int ChannelId { get; set; }

        [JsonProperty("TwelveHoursFlag")]
        public int TwelveHoursFlag { get; set; }

        [JsonProperty("WeekFlag")]
        public int WeekFlag { get; set; }

        [JsonProperty("OSDFontColor")]
        public OsdFontColor OsdFontColor { get; set; } = new OsdFontColor();

        [JsonProperty("OSDFontInverseColor")]
        public OsdFontColor OsdFontInverseColor { get; set; } = new OsdFontColor();
    }

    public class OsdFontColor
    {
        [JsonProperty("R")]
        public int R { get; set; }

        [JsonProperty("G")]
        public int G { get; set; }

        [JsonProperty("B")]
        public int B { get; set; }
    }

    /// <summary>
    /// OSD font sizes in pixels.
    /// </summary>
    public enum FontSize
    {
        Small = 16,
        Medium = 32,
        Large = 64
    }

    /// <summary>
    /// OSD text alignment codes (AlignMode).
    /// </summary>
    public enum FontAlignment
    {
        Left = 0,
        Right = 1
    }

    /// <summary>
    /// What an OSD info item shows (its Type).
    /// </summary>
    public enum OSDInfoType
    {
        None = 0,
        Time = 1,
        /// <summary>
        /// Value 5 is the Type that the parameterless OsdInfoList constructor assigns.
        /// </summary>
        Custom = 5
    }
}
