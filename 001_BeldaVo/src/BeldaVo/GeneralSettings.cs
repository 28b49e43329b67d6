/*
 * Holds a device's identity and descriptive details as observable fields, so a bound view can see
 * changes. FromJson builds an instance from JSON using the serializer settings shared with
 * CameraSettings. The nested ParseStringConverter lets an integer travel in JSON as a quoted
 * string in both directions.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BeldaVo
{
    [JsonObject(MemberSerialization.OptOut)]
    public partial class GeneralSettings : ObservableObject
    {
        /// <summary>
        /// Each [ObservableProperty] field gets a generated public property that raises change
        /// notifications when set; the string fields start as empty rather than null.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("_deviceId")]
        [JsonIgnore]
        private string deviceId = string.Empty;

        [ObservableProperty]
        [JsonProperty("_deviceType")]
        [JsonIgnore]
        private int deviceType;

        [ObservableProperty]
        [JsonProperty("_deviceStyle")]
        [JsonIgnore]
        private string deviceStyle = string.Empty;

        [ObservableProperty]
        [JsonProperty("_deviceName")]
        [JsonIgnore]
        private string deviceName = string.Empty;

        [ObservableProperty]
        [JsonProperty("_deviceIp")]
        [JsonIgnore]
        private string deviceIp = string.Empty;

        [ObservableProperty]
        [JsonProperty("_devicePort")]
        [JsonIgnore]
        private int devicePort;

        [ObservableProperty]
        [JsonProperty("_macAddr")]
        [JsonIgnore]
        private string macAddr = string.Empty;

        [ObservableProperty]
        [JsonProperty("_manufacturerId")]
        [JsonConverter(typeof(ParseStringConverter))]
        [JsonIgnore]
        private int manufacturerId;

        [ObservableProperty]
        [JsonProperty("_manufacturerName")]
        [JsonIgnore]
        private string manufacturerName = string.Empty;

        [ObservableProperty]
        [JsonProperty("_productModel")]
        [JsonIgnore]
        private string productModel = string.Empty;

        [ObservableProperty]
        [JsonProperty("_sn")]
        [JsonIgnore]
        private string sn = string.Empty;

        [ObservableProperty]
        [JsonProperty("_softWareInfo")]
        [JsonIgnore]
        private string softWareInfo = string.Empty;

        [ObservableProperty]
        [JsonProperty("_hardWareInfo")]
        [JsonIgnore]
        private string hardWareInfo = string.Empty;

        /// <summary>
        /// A JSON text of null deserializes to null, and the ?? turns that into a
        /// JsonSerializationException, so callers get either an instance or an exception, never
        /// null.
        /// </summary>
        public static GeneralSettings FromJson(string json) => JsonConvert.DeserializeObject<GeneralSettings>(json, CameraSettings.SerializerSettings) ?? throw new JsonSerializationException("Failed to deserialize GeneralSettings.");

        internal sealed class ParseStringConverter : JsonConverter
        {
            /// <summary>
            /// The converter accepts both int and nullable int, which is why ReadJson may return
            /// null.
            /// </summary>
            public override bool CanConvert(Type t) => t == typeof(int) || t == typeof(int?);

            public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
            {
                // A JSON null yields null instead of going through string parsing.
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                // Reads the token as a string and accepts it only if int.TryParse succeeds: "42"
                // gives 42, while "4.2", "abc" or a number beyond the int range falls through to
                // the exception.
                string value = serializer.Deserialize<string>(reader);
                if (value != null && int.TryParse(value, out int result))
                {
                    return result;
                }
                throw new Exception("Cannot unmarshal type int");
            }

            public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
            {
                if (untypedValue == null)
                {
                    serializer.Serialize(writer, null);
                    return;
                }
                // Writing reverses the read: 7 is emitted as the JSON string "7", and null as a
                // JSON null.
                int value = (int)untypedValue;
                serializer.Serialize(writer, value.ToString());
            }
        }
    }
}
