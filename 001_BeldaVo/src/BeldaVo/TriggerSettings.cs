using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace BeldaVo
{
    public  partial class TriggerSettings : ObservableObject
    {
        /// <summary>
        /// Switch flag of timing self-cleaning(0: Off; 1: On)
        /// </summary>
        [ObservableProperty]
        [JsonProperty("scheduledSelfClean")]
        private bool scheduledSelfClean;

        /// <summary>
        /// Switch flag of automatic cleaning(0: Off; 1: On)
        /// </summary>
        [ObservableProperty]
        [JsonProperty("timedSelfClean")]
        private bool timedSelfClean;

        /// <summary>
        /// (1-3)times,Time in unit of hours
        /// </summary>
        [ObservableProperty]
        [JsonProperty("timeOneHours")]
        private int timeOneHours;

        /// <summary>
        /// (1-3)times,Time in unit of minutes
        /// </summary>
        [ObservableProperty]
        [JsonProperty("timeOneMinutes")]
        private int timeOneMinutes;

        /// <summary>
        /// (1-3)times,Time in unit of hours
        /// </summary>
        [ObservableProperty]
        [JsonProperty("timeTwoHours")]
        private int timeTwoHours;

        /// <summary>
        /// (1-3)times,Time in unit of minutes
        /// </summary>
        [ObservableProperty]
        [JsonProperty("timeTwoMinutes")]
        private int timeTwoMinutes;

        /// <summary>
        /// (1-3)times,Time in unit of hours
        /// </summary>
        [ObservableProperty]
        [JsonProperty("timeThreeHours")]
        private int timeThreeHours;

        /// <summary>
        /// (1-3)times,Time in unit of minutes
        /// </summary>
        [ObservableProperty]
        [JsonProperty("timeThreeMinutes")]
        private int timeThreeMinutes;

        /// <summary>
        /// Cleaning interval(0-1440),between 0-1440 in unit of minutes
        /// </summary>
        [ObservableProperty]
        [JsonProperty("timeInterval")]
        private int timeInterval;

        /// <summary>
        /// Uses the shared CameraSettings serializer settings so the camelCase keys map onto the
        /// attributed fields. A JSON literal null throws instead of returning null. Neither the
        /// hour and minute ranges nor the interval range in the field comments is checked here, so
        /// out-of-range device values are stored as they are.
        /// </summary>
        public static TriggerSettings FromJson(string json) =>
            JsonConvert.DeserializeObject<TriggerSettings>(json, CameraSettings.SerializerSettings) ??
            throw new JsonSerializationException("Failed to deserialize TriggerSettings.");
    }
}
