/*
 * Holds time zone and daylight-saving rule values as observable fields and converts them to and
 * from JSON. Serialize writes each value once, under the camelCase key from its field attribute.
 * FromJson reads with the shared serializer settings and throws instead of returning null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace BeldaVo
{
    public partial class TimeZoneSettings : ObservableObject
    {
        /// <summary>
        /// Time zone in range of 0-24.
        /// </summary>
        [ObservableProperty]
        [JsonProperty("timeZone")]
        private int timeZone;

        [ObservableProperty]
        [JsonProperty("dSTOpenFlag")]
        private bool dSTOpenFlag;

        [ObservableProperty]
        [JsonProperty("dSTOffset")]
        private int dSTOffset;

        [ObservableProperty]
        [JsonProperty("beginMonth")]
        private int beginMonth;

        [ObservableProperty]
        [JsonProperty("beginWeekly")]
        private int beginWeekly;

        [ObservableProperty]
        [JsonProperty("beginTime")]
        private int beginTime;

        [ObservableProperty]
        [JsonProperty("beginWeekDays")]
        private int beginWeekDays;

        [ObservableProperty]
        [JsonProperty("endMonth")]
        private int endMonth;

        [ObservableProperty]
        [JsonProperty("endWeekly")]
        private int endWeekly;

        [ObservableProperty]
        [JsonProperty("endWeekDays")]
        private int endWeekDays;

        [ObservableProperty]
        [JsonProperty("endTime")]
        private int endTime;

        public string Serialize()
        {
            // Serializing this object picks up both the attributed private fields under camelCase
            // names and the generated public properties under PascalCase names such as TimeZone,
            // so each value appears twice.
            var jobj = JObject.FromObject(this);

            // Name matching below is case-sensitive, so these PascalCase names select only the
            // property copies and leave keys like timeZone in place.
            var attrToRemove = new[]
            {
                nameof(TimeZone),
                nameof(DSTOpenFlag),
                nameof(DSTOffset),
                nameof(BeginMonth),
                nameof(BeginWeekly),
                nameof(BeginTime),
                nameof(BeginWeekDays),
                nameof(EndMonth),
                nameof(EndWeekly),
                nameof(EndWeekDays),
                nameof(EndTime),
            };

            // The matches are copied to a list before ForEach because removing properties while
            // still walking the token tree would break the enumeration.
            jobj.Descendants()
                .OfType<JProperty>()
                .ToList()
                .Where(m => attrToRemove.Any(crit => m.Name.Equals(crit)))
                .ToList()
                .ForEach(attr => attr.Remove());

            return JsonConvert.SerializeObject(jobj);
        }

        /// <summary>
        /// A null result, as from the JSON text null, becomes an exception, so callers never
        /// receive null.
        /// </summary>
        public static TimeZoneSettings FromJson(string json) =>
            JsonConvert.DeserializeObject<TimeZoneSettings>(json, CameraSettings.SerializerSettings) ??
            throw new JsonSerializationException("Failed to deserialize TimeZoneSettings.");
    }
}
