using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BeldaVo
{
    /// <summary>
    /// Contains settings configuration for a sensor/channel including time slot schedules and image parameters.
    /// </summary>
    public class SensorSettings
    {
        /// <summary>
        /// Default constructor initializing all parameter list with default value -1
        /// </summary>
        public SensorSettings()
        {
            // With an empty dictionary every lookup below misses, so every field of every group
            // starts at -1, the marker for "not set".
            var paramDict = new Dictionary<int, int>();
            // -1 also marks the channel as unassigned, matching the -1 convention used for every
            // parameter value.
            ChannelId = -1;
            // 先初始化参数列表
            TimeSlotSettings = new TimeSlotSettingsData(paramDict);
            ImageSettings = new ImageSettingsData(paramDict);
            SceneSettings = new SceneSettingsData(paramDict);
            ExposureSettings = new ExposureSettingsData(paramDict);
            WhiteBalanceSettings = new WhiteBalanceSettingsData(paramDict);
            DayNightSettings = new DayNightSettingsData(paramDict);
            NoiseReductionSettings = new NoiseReductionSettingsData(paramDict);
            ImageEnhancementSettings = new ImageEnhancementSettingsData(paramDict);
            ThermalImaggingSettings = new ThermalImaggingSettingsData(paramDict);
        }

        /// <summary>
        /// Initializes a new instance from a channel id and a parameter dictionary.
        /// </summary>
        /// <param name="channel">Channel identifier</param>
        /// <param name="paramDict">Parameter codes mapped to their values</param>
        public SensorSettings(int channel, Dictionary<int, int> paramDict)
        {
            // The same dictionary is handed to every group. Each group picks out only the codes it
            // knows and ignores the rest.
            ChannelId = channel;
            TimeSlotSettings = new TimeSlotSettingsData(paramDict);
            ImageSettings = new ImageSettingsData(paramDict);
            SceneSettings = new SceneSettingsData(paramDict);
            ExposureSettings = new ExposureSettingsData(paramDict);
            WhiteBalanceSettings = new WhiteBalanceSettingsData(paramDict);
            DayNightSettings = new DayNightSettingsData(paramDict);
            NoiseReductionSettings = new NoiseReductionSettingsData(paramDict);
            ImageEnhancementSettings = new ImageEnhancementSettingsData(paramDict);
            ThermalImaggingSettings = new ThermalImaggingSettingsData(paramDict);
        }

        /// <summary>
        /// Gets or sets the channel identifier.
        /// </summary>
        [JsonProperty("channel_id")]
        public int ChannelId { get; set; }

        /// <summary>
        /// Gets or sets the time slot settings data.
        /// </summary>
        [JsonProperty("TimeSlotSettings")]
        public TimeSlotSettingsData TimeSlotSettings { get; set; }

        /// <summary>
        /// Gets or sets the image related settings data.
        /// </summary>
        [JsonProperty("ImageSettings")]
        public ImageSettingsData ImageSettings { get; set; }

        /// <summary>
        /// Gets or sets the scene related settings data.
        /// </summary>
        [JsonProperty("SceneSettings")]
        public SceneSettingsData SceneSettings { get; set; }

        /// <summary>
        /// Gets or sets the exposure related settings data.
        /// </summary>
        [JsonProperty("ExposureSettings")]
        public ExposureSettingsData ExposureSettings { get; set; }

        /// <summary>
        /// Gets or sets the white balance related settings data.
        /// </summary>
        [JsonProperty("WhiteBalanceSettings")]
        public WhiteBalanceSettingsData WhiteBalanceSettings { get; set; }

        /// <summary>
        /// Gets or sets the day/night mode related settings data.
        /// </summary>
        [JsonProperty("DayNightSettings")]
        public DayNightSettingsData DayNightSettings { get; set; }

        /// <summary>
        /// Gets or sets the noise reduction related settings data.
        /// </summary>
        [JsonProperty("NoiseReductionSettings")]
        public NoiseReductionSettingsData NoiseReductionSettings { get; set; }

        /// <summary>
        /// Gets or sets the image enhancement related settings data.
        /// </summary>
        [JsonProperty("ImageEnhancementSettings")]
        public ImageEnhancementSettingsData ImageEnhancementSettings { get; set; }

        /// <summary>
        /// Gets or sets the thermal imagging related settings data.
        /// </summary>
        [JsonProperty("ThermalImaggingSettings")]
        public ThermalImaggingSettingsData ThermalImaggingSettings { get; set; }

        /// <summary>
        /// Mirrors the JSON the device sends: a channel id plus a single string of packed
        /// "(code,value)" pairs, for example "(34,50)(2321,60)".
        /// </summary>
        public class SensorSettingsRaw
        {
            /// <summary>
            /// Gets or sets the raw channel id.
            /// </summary>
            [JsonProperty("channel_id")]
            public int ChannelId { get; set; }

            /// <summary>
            /// Gets or sets the raw sensor settings.
            /// </summary>
            [JsonProperty("param")]
            public string Param { get; set; } = string.Empty;

            /// <summary>
            /// Throws when the JSON deserializes to null, so callers never receive a null raw
            /// object.
            /// </summary>
            public static SensorSettingsRaw FromJson(string json)
            {
                // Uses the shared serializer settings of CameraSettings, so JSON handling matches
                // the rest of the library.
                return JsonConvert.DeserializeObject<SensorSettingsRaw>(json, CameraSettings.SerializerSettings)
                       ?? throw new JsonSerializationException("Failed to deserialize SensorSettingsRaw.");
            }

            /// <summary>
            /// Splits the packed parameter text into (code, value) pairs in the order they appear.
            /// For "(34,50)(176,2)", the result is (34,50) and (176,2).
            /// </summary>
            public List<Tuple<int, int>> GetParamTuples()
            {
                var tuples = new List<Tuple<int, int>>();

                // A null, blank or one-character string has no enclosing parentheses to strip, so
                // it yields an empty list. Every setting then stays at -1.
                if (string.IsNullOrWhiteSpace(Param) || Param.Length < 2)
                {
                    return tuples;
                }

                // 去掉首尾括号，拆成多个 (x,y)
                string inner = Param.Substring(1, Param.Length - 2);
                // The string has lost its outer parentheses at this point, so ")(" is the only
                // separator left between pairs. "34,50)(176,2" becomes "34,50" and "176,2".
                var parts = inner.Split(")(");
                foreach (var part in parts)
                {
                    // Each part must be exactly "code,value" with integer text on both sides.
                    // int.Parse throws FormatException on anything else, and a part with no comma
                    // throws when kv[1] is read.
                    var kv = part.Split(',');
                    // Negative values parse as well, so a device value of -1 becomes
                    // indistinguishable from "not set" once it reaches the setting classes.
                    tuples.Add(Tuple.Create(int.Parse(kv[0]), int.Parse(kv[1])));
                }

                return tuples;
            }

            /// <summary>
            /// ToDictionary throws ArgumentException if the same code appears twice in the packed
            /// string, so each code may occur only once per channel.
            /// </summary>
            public Dictionary<int, int> GetParamDictionary()
            {
                return GetParamTuples().ToDictionary(x => x.Item1, x => x.Item2);
            }
        }

        /// <summary>
        /// Schedule parameters use codes 8000 to 8004. Each property holds the raw device integer,
        /// or -1 when the code was absent.
        /// </summary>
        public class TimeSlotSettingsData
        {
            public TimeSlotSettingsData(Dictionary<int, int> paramDict)
            {
                int value;
                // TryGetValue overwrites value on every call, so one local can be reused for all
                // lookups without stale data carrying over.
                Enable = paramDict.TryGetValue(8000, out value) ? value : -1;
                StartTimeHours = paramDict.TryGetValue(8001, out value) ? value : -1;
                StartTimeMinutes = paramDict.TryGetValue(8002, out value) ? value : -1;
                EndTimeHours = paramDict.TryGetValue(8003, out value) ? value : -1;
                EndTimeMinutes = paramDict.TryGetValue(8004, out value) ? value : -1;
            }
            /// <summary>
            /// Gets or sets the timeslot enabled flag.
            /// </summary>
            [JsonProperty("Enable")]
            public int Enable { get; set; }

            /// <summary>
            /// Gets or sets the start hour of the time slot.
            /// </summary>
            [JsonProperty("StartTimeHours")]
            public int StartTimeHours { get; set; }

            /// <summary>
            /// Gets or sets the start minute of the time slot.
            /// </summary>
            [JsonProperty("StartTimeMinutes")]
            public int StartTimeMinutes { get; set; }

            /// <summary>
            /// Gets or sets the end hour of the time slot.
            /// </summary>
            [JsonProperty("EndTimeHours")]
            public int EndTimeHours { get; set; }

            /// <summary>
            /// Gets or sets the end minute of the time slot.
            /// </summary>
            [JsonProperty("EndTimeMinutes")]
            public int EndTimeMinutes { get; set; }

            /// <summary>
            /// Emits only the fields that are not -1, as "(code,value)" pairs in the fixed order
            /// 8000 to 8004. With every field at -1 the result is an empty string.
            /// </summary>
            public string ToJsonRaw()
            {
                return "" +
                    (Enable != -1 ? $"(8000,{Enable})" : string.Empty) +
                    (StartTimeHours != -1 ? $"(8001,{StartTimeHours})" : string.Empty) +
                    (StartTimeMinutes != -1 ? $"(8002,{StartTimeMinutes})" : string.Empty) +
                    (EndTimeHours != -1 ? $"(8003,{EndTimeHours})" : string.Empty) +
                    (EndTimeMinutes != -1 ? $"(8004,{EndTimeMinutes})" : string.Empty);
            }
        }

        /// <summary>
        /// Brightness uses code 34, while the other image values use codes in the 2300 range. The
        /// codes are the device's and must match it exactly.
        /// </summary>
        public class ImageSettingsData
        {
            public ImageSettingsData(Dictionary<int, int> paramDict)
            {
                int value;
                Brightness = paramDict.TryGetValue(34, out value) ? value : -1;
                Sharpness = paramDict.TryGetValue(2321, out value) ? value : -1;
                Contrast = paramDict.TryGetValue(2353, out value) ? value : -1;
                Saturation = paramDict.TryGetValue(2337, out value) ? value : -1;
            }
            /// <summary>
            /// Gets or sets the brightness value.
            /// </summary>
            [JsonProperty("Brightness")]
            public int Brightness { get; set; }

            /// <summary>
            /// Gets or sets the sharpness value.
            /// </summary>
            [JsonProperty("Sharpness")]
            public int Sharpness { get; set; }

            /// <summary>
            /// Gets or sets the contrast value.
            /// </summary>
            [JsonProperty("Contrast")]
            public int Contrast { get; set; }

            /// <summary>
            /// Gets or sets the saturation value.
            /// </summary>
            [JsonProperty("Saturation")]
            public int Saturation { get; set; }

            /// <summary>
            /// For Brightness 50 and Sharpness 60 with the rest at -1, this gives
            /// "(34,50)(2321,60)".
            /// </summary>
            public string ToJsonRaw()
            {
                return "" +
                    (Brightness != -1 ? $"(34,{Brightness})" : string.Empty) +
                    (Sharpness != -1 ? $"(2321,{Sharpness})" : string.Empty) +
                    (Contrast != -1 ? $"(2353,{Contrast})" : string.Empty) +
                    (Saturation != -1 ? $"(2337,{Saturation})" : string.Empty);
            }
        }

        /// <summary>
        /// The Mirror code 2384 is also read by ThermalImaggingSettingsData, so both classes
        /// receive the same value from one dictionary.
        /// </summary>
        public class SceneSettingsData
        {
            public SceneSettingsData(Dictionary<int, int> paramDict)
            {
                int value;
                Scene = paramDict.TryGetValue(176, out value) ? value : -1;
                Mirror = paramDict.TryGetValue(2384, out value) ? value : -1;
                CorridorMode = paramDict.TryGetValue(2385, out value) ? value : -1;
            }
            /// <summary>
            /// Gets or sets the scene type.
            /// </summary>
            [JsonProperty("Scene")]
            public int Scene { get; set; }

            /// <summary>
            /// Gets or sets the mirror setting.
            /// </summary>
            [JsonProperty("Mirror")]
            public int Mirror { get; set; }

            /// <summary>
            /// Gets or sets the corridor mode enabled flag.
            /// </summary>
            [JsonProperty("CorridorMode")]
            public int CorridorMode { get; set; }

            /// <summary>
            /// The pair order here follows the property order rather than the numeric order of the
            /// codes. Keep the two in step when adding a field.
            /// </summary>
            public string ToJsonRaw()
            {
                return "" +
                    (Scene != -1 ? $"(176,{Scene})" : string.Empty) +
                    (Mirror != -1 ? $"(2384,{Mirror})" : string.Empty) +
                    (CorridorMode != -1 ? $"(2385,{CorridorMode})" : string.Empty);
            }
        }

        /// <summary>
        /// Exposure codes are not in numeric order here. Each property is tied only to its code,
        /// not to its position.
        /// </summary>
        public class ExposureSettingsData
        {
            public ExposureSettingsData(Dictionary<int, int> paramDict)
            {
                int value;
                Mode = paramDict.TryGetValue(16, out value) ? value : -1;
                Area = paramDict.TryGetValue(96, out value) ? value : -1;
                Aperture = paramDict.TryGetValue(80, out value) ? value : -1;
                ApertureSpeed = paramDict.TryGetValue(81, out value) ? value : -1;
                MaxShutter = paramDict.TryGetValue(49, out value) ? value : -1;
                FixedShutter = paramDict.TryGetValue(50, out value) ? value : -1;
                MaxGain = paramDict.TryGetValue(65, out value) ? value : -1;
                FixedGain = paramDict.TryGetValue(66, out value) ? value : -1;
            }
            /// <summary>
            /// Gets or sets the exposure mode.
            /// </summary>
            [JsonProperty("Mode")]
            public int Mode { get; set; }

            /// <summary>
            /// Gets or sets the exposure area parameter.
            /// </summary>
            [JsonProperty("Area")]
            public int Area { get; set; }

            /// <summary>
            /// Gets or sets the aperture value.
            /// </summary>
            [JsonProperty("Aperture")]
            public int Aperture { get; set; }

            /// <summary>
            /// Gets or sets the aperture speed.
            /// </summary>
            [JsonProperty("ApertureSpeed")]
            public int ApertureSpeed { get; set; }

            /// <summary>
            /// Gets or sets the maximum shutter speed.
            /// </summary>
            [JsonProperty("MaxShutter")]
            public int MaxShutter { get; set; }

            /// <summary>
            /// Gets or sets the fixed shutter speed.
            /// </summary>
            [JsonProperty("FixedShutter")]
            public int FixedShutter { get; set; }

            /// <summary>
            /// Gets or sets the maximum gain value.
            /// </summary>
            [JsonProperty("MaxGain")]
            public int MaxGain { get; set; }

            /// <summary>
            /// Gets or sets the fixed gain value.
            /// </summary>
            [JsonProperty("FixedGain")]
            public int FixedGain { get; set; }

            /// <summary>
            /// Emission order matches the constructor's lookup order: 16, 96, 80, 81, 49, 50, 65,
            /// 66.
            /// </summary>
            public string ToJsonRaw()
            {
                return "" +
                    (Mode != -1 ? $"(16,{Mode})" : string.Empty) +
                    (Area != -1 ? $"(96,{Area})" : string.Empty) +
                    (Aperture != -1 ? $"(80,{Aperture})" : string.Empty) +
                    (ApertureSpeed != -1 ? $"(81,{ApertureSpeed})" : string.Empty) +
                    (MaxShutter != -1 ? $"(49,{MaxShutter})" : string.Empty) +
                    (FixedShutter != -1 ? $"(50,{FixedShutter})" : string.Empty) +
                    (MaxGain != -1 ? $"(65,{MaxGain})" : string.Empty) +
                    (FixedGain != -1 ? $"(66,{FixedGain})" : string.Empty);
            }
        }

        /// <summary>
        /// Code 769 is not read, so the gap between 768 and 770 is intentional for this class and
        /// nothing in it maps to that code.
        /// </summary>
        public class WhiteBalanceSettingsData
        {
            public WhiteBalanceSettingsData(Dictionary<int, int> paramDict)
            {
                int value;
                Mode = paramDict.TryGetValue(768, out value) ? value : -1;
                RedGain = paramDict.TryGetValue(770, out value) ? value : -1;
                BlueGain = paramDict.TryGetValue(771, out value) ? value : -1;
            }
            /// <summary>
            /// Gets or sets the white balance mode.
            /// </summary>
            [JsonProperty("Mode")]
            public int Mode { get; set; }

            /// <summary>
            /// Gets or sets the red channel gain.
            /// </summary>
            [JsonProperty("RedGain")]
            public int RedGain { get; set; }

            /// <summary>
            /// Gets or sets the blue channel gain.
            /// </summary>
            [JsonProperty("BlueGain")]
            public int BlueGain { get; set; }

            /// <summary>
            /// A gain of 0 is still written, because only -1 is treated as unset.
            /// </summary>
            public string ToJsonRaw()
            {
                return "" +
                    (Mode != -1 ? $"(768,{Mode})" : string.Empty) +
                    (RedGain != -1 ? $"(770,{RedGain})" : string.Empty) +
                    (BlueGain != -1 ? $"(771,{BlueGain})" : string.Empty);
            }
        }

        /// <summary>
        /// Code 148 is skipped between DelaySeconds and DayNightHours, and 162 between mode and
        /// intensity. Those codes are dropped if they appear.
        /// </summary>
        public class DayNightSettingsData
        {
            public DayNightSettingsData(Dictionary<int, int> paramDict)
            {
                int value;
                Mode = paramDict.TryGetValue(144, out value) ? value : -1;
                DayNightThreshold = paramDict.TryGetValue(145, out value) ? value : -1;
                NightDayThreshold = paramDict.TryGetValue(146, out value) ? value : -1;
                DelaySeconds = paramDict.TryGetValue(147, out value) ? value : -1;
                DayNightHours = paramDict.TryGetValue(149, out value) ? value : -1;
                DayNightMinutes = paramDict.TryGetValue(150, out value) ? value : -1;
                TurnoverTimeHours = paramDict.TryGetValue(151, out value) ? value : -1;
                TurnoverTimeMinutes = paramDict.TryGetValue(152, out value) ? value : -1;
                InfraredLightSwitch = paramDict.TryGetValue(160, out value) ? value : -1;
                InfraredLightMode = paramDict.TryGetValue(161, out value) ? value : -1;
                InfraredLightIntensity = paramDict.TryGetValue(163, out value) ? value : -1;
            }
            /// <summary>
            /// Gets or sets the day/night mode.
            /// </summary>
            [JsonProperty("Mode")]
            public int Mode { get; set; }

            /// <summary>
            /// Gets or sets the day to night threshold.
            /// </summary>
            [JsonProperty("DayNightThreshold")]
            public int DayNightThreshold { get; set; }

            /// <summary>
            /// Gets or sets the night to day threshold.
            /// </summary>
            [JsonProperty("NightDayThreshold")]
            public int NightDayThreshold { get; set; }

            /// <summary>
            /// Gets or sets the switch delay in seconds.
            /// </summary>
            [JsonProperty("DelaySeconds")]
            public int DelaySeconds { get; set; }

            /// <summary>
            /// Gets or sets the day/night hours setting.
            /// </summary>
            [JsonProperty("DayNightHours")]
            public int DayNightHours { get; set; }

            /// <summary>
            /// Gets or sets the day/night minutes setting.
            /// </summary>
            [JsonProperty("DayNightMinutes")]
            public int DayNightMinutes { get; set; }

            /// <summary>
            /// Gets or sets the switch turnover time in hours.
            /// </summary>
            [JsonProperty("TurnoverTimeHours")]
            public int TurnoverTimeHours { get; set; }

            /// <summary>
            /// Gets or sets the switch turnover time in minutes.
            /// </summary>
            [JsonProperty("TurnoverTimeMinutes")]
            public int TurnoverTimeMinutes { get; set; }

            /// <summary>
            /// Gets or sets the infrared light switch value.
            /// </summary>
            [JsonProperty("InfraredLightSwitch")]
            public int InfraredLightSwitch { get; set; }

            /// <summary>
            /// Gets or sets the infrared light mode.
            /// </summary>
            [JsonProperty("InfraredLightMode")]
            public int InfraredLightMode { get; set; }

            /// <summary>
            /// Gets or sets the infrared light intensity.
            /// </summary>
            [JsonProperty("InfraredLightIntensity")]
            public int InfraredLightIntensity { get; set; }

            /// <summary>
            /// Eleven optional pairs. Fields left at -1, for example because the device did not
            /// report them, are omitted rather than sent as -1.
            /// </summary>
            public string ToJsonRaw()
            {
                return "" +
                    (Mode != -1 ? $"(144,{Mode})" : string.Empty) +
                    (DayNightThreshold != -1 ? $"(145,{DayNightThreshold})" : string.Empty) +
                    (NightDayThreshold != -1 ? $"(146,{NightDayThreshold})" : string.Empty) +
                    (DelaySeconds != -1 ? $"(147,{DelaySeconds})" : string.Empty) +
                    (DayNightHours != -1 ? $"(149,{DayNightHours})" : string.Empty) +
                    (DayNightMinutes != -1 ? $"(150,{DayNightMinutes})" : string.Empty) +
                    (TurnoverTimeHours != -1 ? $"(151,{TurnoverTimeHours})" : string.Empty) +
                    (TurnoverTimeMinutes != -1 ? $"(152,{TurnoverTimeMinutes})" : string.Empty) +
                    (InfraredLightSwitch != -1 ? $"(160,{InfraredLightSwitch})" : string.Empty) +
                    (InfraredLightMode != -1 ? $"(161,{InfraredLightMode})" : string.Empty) +
                    (InfraredLightIntensity != -1 ? $"(163,{InfraredLightIntensity})" : string.Empty);
            }
        }

        /// <summary>
        /// 2D maximum intensity is code 2306 and manual strength is 2307, which is the reverse of
        /// the property order. The same applies to 2312 and 2313 for 3D.
        /// </summary>
        public class NoiseReductionSettingsData
        {
            public NoiseReductionSettingsData(Dictionary<int, int> paramDict)
            {
                int value;
                Enable2D = paramDict.TryGetValue(2304, out value) ? value : -1;
                Mode2D = paramDict.TryGetValue(2305, out value) ? value : -1;
                ManualStrength2D = paramDict.TryGetValue(2307, out value) ? value : -1;
                MaxIntensity2D = paramDict.TryGetValue(2306, out value) ? value : -1;
                Enable3D = paramDict.TryGetValue(2308, out value) ? value : -1;
                Mode3D = paramDict.TryGetValue(2309, out value) ? value : -1;
                ManualStrength3D = paramDict.TryGetValue(2313, out value) ? value : -1;
                MaxIntensity3D = paramDict.TryGetValue(2312, out value) ? value : -1;
            }
            /// <summary>
            /// Gets or sets whether 2D noise reduction is enabled.
            /// </summary>
            [JsonProperty("Enable2D")]
            public int Enable2D { get; set; }

            /// <summary>
            /// Gets or sets the 2D noise reduction mode.
            /// </summary>
            [JsonProperty("Mode2D")]
            public int Mode2D { get; set; }

            /// <summary>
            /// Gets or sets the 2D manual strength factor.
            /// </summary>
            [JsonProperty("ManualStrength2D")]
            public int ManualStrength2D { get; set; }

            /// <summary>
            /// Gets or sets the maximum intensity for 2D noise reduction.
            /// </summary>
            [JsonProperty("MaxIntensity2D")]
            public int MaxIntensity2D { get; set; }

            /// <summary>
            /// Gets or sets whether 3D noise reduction is enabled.
            /// </summary>
            [JsonProperty("Enable3D")]
            public int Enable3D { get; set; }

            /// <summary>
            /// Gets or sets the 3D noise reduction mode.
            /// </summary>
            [JsonProperty("Mode3D")]
            public int Mode3D { get; set; }

            /// <summary>
            /// Gets or sets the 3D manual strength factor.
            /// </summary>
            [JsonProperty("ManualStrength3D")]
            public int ManualStrength3D { get; set; }

            /// <summary>
            /// Gets or sets the maximum intensity for 3D noise reduction.
            /// </summary>
            [JsonProperty("MaxIntensity3D")]
            public int MaxIntensity3D { get; set; }

            /// <summary>
            /// Output follows the property order, so 2307 is written before 2306 and 2313 before
            /// 2312.
            /// </summary>
            public string ToJsonRaw()
            {
                return "" +
                    (Enable2D != -1 ? $"(2304,{Enable2D})" : string.Empty) +
                    (Mode2D != -1 ? $"(2305,{Mode2D})" : string.Empty) +
                    (ManualStrength2D != -1 ? $"(2307,{ManualStrength2D})" : string.Empty) +
                    (MaxIntensity2D != -1 ? $"(2306,{MaxIntensity2D})" : string.Empty) +
                    (Enable3D != -1 ? $"(2308,{Enable3D})" : string.Empty) +
                    (Mode3D != -1 ? $"(2309,{Mode3D})" : string.Empty) +
                    (ManualStrength3D != -1 ? $"(2313,{ManualStrength3D})" : string.Empty) +
                    (MaxIntensity3D != -1 ? $"(2312,{MaxIntensity3D})" : string.Empty);
            }
        }

        /// <summary>
        /// Each switch code pairs with a value code. A switch and its value are emitted
        /// independently, so either may appear without the other.
        /// </summary>
        public class ImageEnhancementSettingsData
        {
            /// <summary>
            /// The WideDynamicSwitch codes.
            /// </summary>
            public enum WideDynamicSwitchStatus
            {
                Off = 0,
                On = 1
            }

            public ImageEnhancementSettingsData(Dictionary<int, int> paramDict)
            {
                int value;
                WideDynamicSwitch = paramDict.TryGetValue(2368, out value) ? value : -1;
                WideDynamicValue = paramDict.TryGetValue(2369, out value) ? value : -1;
                LightSuppressionSwitch = paramDict.TryGetValue(112, out value) ? value : -1;
                LightSuppressionValue = paramDict.TryGetValue(113, out value) ? value : -1;
                BacklightCompensationSwitch = paramDict.TryGetValue(128, out value) ? value : -1;
                BacklightCompensationValue = paramDict.TryGetValue(130, out value) ? value : -1;
                ElectronicImageStabilization = paramDict.TryGetValue(2416, out value) ? value : -1;
                DefoggingSwitch = paramDict.TryGetValue(2400, out value) ? value : -1;
                DefoggingValue = paramDict.TryGetValue(2401, out value) ? value : -1;
            }
            /// <summary>
            /// Gets or sets the wide dynamic switch.
            /// </summary>
            [JsonProperty("WideDynamicSwitch")]
            public int WideDynamicSwitch { get; set; }

            /// <summary>
            /// Gets or sets the wide dynamic value.
            /// </summary>
            [JsonProperty("WideDynamicValue")]
            public int WideDynamicValue { get; set; }

            /// <summary>
            /// Gets or sets the light suppression switch.
            /// </summary>
            [JsonProperty("LightSuppressionSwitch")]
            public int LightSuppressionSwitch { get; set; }

            /// <summary>
            /// Gets or sets the light suppression value.
            /// </summary>
            [JsonProperty("LightSuppressionValue")]
            public int LightSuppressionValue { get; set; }

            /// <summary>
            /// Gets or sets the backlight compensation switch.
            /// </summary>
            [JsonProperty("BacklightCompensationSwitch")]
            public int BacklightCompensationSwitch { get; set; }

            /// <summary>
            /// Gets or sets the backlight compensation value.
            /// </summary>
            [JsonProperty("BacklightCompensationValue")]
            public int BacklightCompensationValue { get; set; }

            /// <summary>
            /// Gets or sets the electronic image stabilization option.
            /// </summary>
            [JsonProperty("ElectronicImageStabilization")]
            public int ElectronicImageStabilization { get; set; }

            /// <summary>
            /// Gets or sets the defogging switch.
            /// </summary>
            [JsonProperty("DefoggingSwitch")]
            public int DefoggingSwitch { get; set; }

            /// <summary>
            /// Gets or sets the defogging value.
            /// </summary>
            [JsonProperty("DefoggingValue")]
            public int DefoggingValue { get; set; }

            /// <summary>
            /// Pairs come out in the property order: 2368, 2369, 112, 113, 128, 130, 2416, 2400,
            /// 2401.
            /// </summary>
            public string ToJsonRaw()
            {
                return "" +
                    (WideDynamicSwitch != -1 ? $"(2368,{WideDynamicSwitch})" : string.Empty) +
                    (WideDynamicValue != -1 ? $"(2369,{WideDynamicValue})" : string.Empty) +
                    (LightSuppressionSwitch != -1 ? $"(112,{LightSuppressionSwitch})" : string.Empty) +
                    (LightSuppressionValue != -1 ? $"(113,{LightSuppressionValue})" : string.Empty) +
                    (BacklightCompensationSwitch != -1 ? $"(128,{BacklightCompensationSwitch})" : string.Empty) +
                    (BacklightCompensationValue != -1 ? $"(130,{BacklightCompensationValue})" : string.Empty) +
                    (ElectronicImageStabilization != -1 ? $"(2416,{ElectronicImageStabilization})" : string.Empty) +
                    (DefoggingSwitch != -1 ? $"(2400,{DefoggingSwitch})" : string.Empty) +
                    (DefoggingValue != -1 ? $"(2401,{DefoggingValue})" : string.Empty);
            }
        }

        /// <summary>
        /// Mirror shares code 2384 with SceneSettingsData.Mirror. The remaining codes lie in the
        /// 8201 to 8217 range, and Brightness (8217) is separate from the image Brightness code 34.
        /// </summary>
        public class ThermalImaggingSettingsData
        {
            public ThermalImaggingSettingsData(Dictionary<int, int> paramDict)
            {
                int value;
                Mirror = paramDict.TryGetValue(2384, out value) ? value : -1;
                PseudoColorMode = paramDict.TryGetValue(8201, out value) ? value : -1;
                ElectronicAmplification = paramDict.TryGetValue(8202, out value) ? value : -1;
                VideoGainOne = paramDict.TryGetValue(8203, out value) ? value : -1;
                VideoGainTwo = paramDict.TryGetValue(8204, out value) ? value : -1;
                TriggerCorrection = paramDict.TryGetValue(8205, out value) ? value : -1;
                Brightness = paramDict.TryGetValue(8217, out value) ? value : -1;
                FocusStep = paramDict.TryGetValue(8206, out value) ? value : -1;
                DVEType = paramDict.TryGetValue(8207, out value) ? value : -1;
                TemperatureBarDisplay = paramDict.TryGetValue(8208, out value) ? value : -1;
            }
            /// <summary>
            /// Gets or sets the mirror setting.
            /// </summary>
            [JsonProperty("Mirror")]
            public int Mirror { get; set; }

            /// <summary>
            /// Gets or sets the pseudo color mode.
            /// </summary>
            [JsonProperty("PseudoColorMode")]
            public int PseudoColorMode { get; set; }

            /// <summary>
            /// Gets or sets the electronic signal amplification value.
            /// </summary>
            [JsonProperty("ElectronicAmplification")]
            public int ElectronicAmplification { get; set; }

            /// <summary>
            /// Gets or sets the first video gain value.
            /// </summary>
            [JsonProperty("VideoGainOne")]
            public int VideoGainOne { get; set; }

            /// <summary>
            /// Gets or sets the second video gain value.
            /// </summary>
            [JsonProperty("VideoGainTwo")]
            public int VideoGainTwo { get; set; }

            /// <summary>
            /// Gets or sets the trigger correction value.
            /// </summary>
            [JsonProperty("TriggerCorrection")]
            public int TriggerCorrection { get; set; }

            /// <summary>
            /// Gets or sets the brightness value.
            /// </summary>
            [JsonProperty("Brightness")]
            public int Brightness { get; set; }

            /// <summary>
            /// Gets or sets the focus step value.
            /// </summary>
            [JsonProperty("FocusStep")]
            public int FocusStep { get; set; }

            /// <summary>
            /// Gets or sets the DVE type (mode).
            /// </summary>
            [JsonProperty("DVEType")]
            public int DVEType { get; set; }

            /// <summary>
            /// Gets or sets the temperature bar display option.
            /// </summary>
            [JsonProperty("TemperatureBarDisplay")]
            public int TemperatureBarDisplay { get; set; }

            /// <summary>
            /// Brightness is written between TriggerCorrection and FocusStep, following the
            /// property order rather than the numeric order of the codes.
            /// </summary>
            public string ToJsonRaw()
            {
                return "" +
                    (Mirror != -1 ? $"(2384,{Mirror})" : string.Empty) +
                    (PseudoColorMode != -1 ? $"(8201,{PseudoColorMode})" : string.Empty) +
                    (ElectronicAmplification != -1 ? $"(8202,{ElectronicAmplification})" : string.Empty) +
                    (VideoGainOne != -1 ? $"(8203,{VideoGainOne})" : string.Empty) +
                    (VideoGainTwo != -1 ? $"(8204,{VideoGainTwo})" : string.Empty) +
                    (TriggerCorrection != -1 ? $"(8205,{TriggerCorrection})" : string.Empty) +
                    (Brightness != -1 ? $"(8217,{Brightness})" : string.Empty) +
                    (FocusStep != -1 ? $"(8206,{FocusStep})" : string.Empty) +
                    (DVEType != -1 ? $"(8207,{DVEType})" : string.Empty) +
                    (TemperatureBarDisplay != -1 ? $"(8208,{TemperatureBarDisplay})" : string.Empty);
            }
        }

        /// <summary>
        /// Deserializes a JSON string into a <see cref="SensorSettings"/> instance.
        /// </summary>
        /// <param name="json">JSON string representing sensor settings</param>
        /// <returns>A new instance of <see cref="SensorSettings"/></returns>
        public static SensorSettings FromJson(string json)
        {
            // Throws JsonSerializationException when the JSON yields null, and FormatException or
            // ArgumentException when the packed text is malformed or repeats a code.
            var raw = SensorSettingsRaw.FromJson(json);
            // Codes that no group knows are carried in this dictionary but are not kept by any
            // settings object.
            var dict = raw.GetParamDictionary();
            return new SensorSettings(raw.ChannelId, dict);
        }

        /// <summary>
        /// Builds the JSON by hand so the packed text can be written verbatim. This is safe only
        /// because every value is an int, so no quoting or escaping is needed. For channel 1 with
        /// Brightness 50, the result is {"channel_id":1,"param":"(34,50)"}.
        /// </summary>
        public string ToJsonRaw()
        {
            // Groups are concatenated in a fixed order. If every field is -1, param becomes an
            // empty string.
            return "{\"channel_id\":" + ChannelId
                + ",\"param\":\""
                + TimeSlotSettings.ToJsonRaw()
                + ImageSettings.ToJsonRaw()
                + SceneSettings.ToJsonRaw()
                + ExposureSettings.ToJsonRaw()
                + WhiteBalanceSettings.ToJsonRaw()
                + DayNightSettings.ToJsonRaw()
                + NoiseReductionSettings.ToJsonRaw()
                + ImageEnhancementSettings.ToJsonRaw()
                + "\"}";
        }
    }
}
