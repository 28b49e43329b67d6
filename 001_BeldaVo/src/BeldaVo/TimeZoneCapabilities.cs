using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using System.Linq;


namespace BeldaVo
{
    public partial class TimeZoneCapabilities : ObservableObject
    {
        /// <summary>
        /// Returns a new <see cref="TimeZoneCapabilities"/> object containing information from a json string.
        /// </summary>
        /// <param name="json">The json string from the camera.</param>
        /// <returns>A new <see cref="TimeZoneCapabilities"/> object.</returns>
        /// <exception cref="JsonSerializationException">Thrown when there is an error deserializing the server response.</exception>
        public static TimeZoneCapabilities FromJson(string json)
            => JsonConvert.DeserializeObject<TimeZoneCapabilities>(json, CameraSettings.SerializerSettings)
               ?? throw new JsonSerializationException("Failed to deserialize TimeZoneCapabilities.");


            /// <summary>
            /// The JSON key includes a leading underscore. Because the field starts as an empty
            /// array, it is never null after deserialization unless the JSON explicitly sets it to
            /// null.
            /// </summary>
            [JsonProperty("_timeZoneAbility")]
            [ObservableProperty]
            private TimeZoneCapabilitiesItem[] timeZoneAbility = [];

        public partial class TimeZoneCapabilitiesItem : ObservableObject
        {
           
            /// <summary>
            /// Returns a new <see cref="TimeZoneCapabilitiesItem"/> object containing information from a json string.
            /// </summary>
            /// <param name="json">The json string from the camera.</param>
            /// <returns>A new <see cref="TimeZoneCapabilitiesItem"/> object.</returns>
            /// <exception cref="JsonSerializationException">Thrown when there is an error deserializing the server response.</exception>
            public static TimeZoneCapabilitiesItem FromJson(string json)
                => JsonConvert.DeserializeObject<TimeZoneCapabilitiesItem>(json, CameraSettings.SerializerSettings)
                   ?? throw new JsonSerializationException("Failed to deserialize TimeZoneCapabilitiesItem.");

            /// <summary>
            /// The ID has type int. If the JSON value is missing, it stays 0.
            /// </summary>
            [JsonProperty("timeZoneID")]
            [ObservableProperty]
            private int timeZoneID;

            /// <summary>
            /// Starts as an empty string, so it stays non-null when the key is absent.
            /// </summary>
            [JsonProperty("timeZoneName")]
            [ObservableProperty]
            private string timeZoneName = string.Empty;

            /// <summary>
            /// The JSON key begins with a lowercase d followed by "ST". Renaming it to ordinary
            /// casing would depend on the serializer settings for a match.
            /// </summary>
            [JsonProperty("dSTTimeZoneAbbreviation")]
            [ObservableProperty]
            private string dstTimeZoneAbbreviation = string.Empty;

            /// <summary>
            /// The JSON key begins with a lowercase s followed by "TD", the same unusual casing as
            /// the daylight-saving key.
            /// </summary>
            [JsonProperty("sTDTimeZoneAbbreviation")]
            [ObservableProperty]
            private string stdTimeZoneAbbreviation = string.Empty;



        }

        /// <summary>
        /// Day codes of the daylight saving start and end, Sunday first.
        /// </summary>
        public enum DayOfWeekEnum
        {
            Sunday = 0,
            Monday,
            Tuesday,
            Wednesday,
            Thursday,
            Friday,
            Saturday
        }
    }
}
