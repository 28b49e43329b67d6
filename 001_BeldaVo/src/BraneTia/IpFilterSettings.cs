/*
 * Describes an IP filter as an enable flag, a mode number and two lists of address ranges, each
 * range being a begin string, an end string and a description. Everything is read from JSON with
 * the shared camera serializer settings.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using BeldaVo;

namespace BraneTia;

public class IpFilterSettings
{
    [JsonProperty("enable")]
    public bool Enable { get; set; }

    [JsonProperty("mode")]
    public int Mode { get; set; }

    [JsonProperty("black_list")]
    public ObservableCollection<IpFilterItem> Black_List { get; set; }

    [JsonProperty("white_list")]
    public ObservableCollection<IpFilterItem> White_List { get; set; }

    /// <summary>
    /// Starting with empty lists means JSON that lacks a list key still leaves a non-null
    /// collection, because Newtonsoft adds items into an existing collection.
    /// </summary>
    public IpFilterSettings()
    {
        Enable = false;
        Mode = 0;
        Black_List = new ObservableCollection<IpFilterItem>();
        White_List = new ObservableCollection<IpFilterItem>();
    }

    public static IpFilterSettings FromJson(string json)
    {
        return JsonConvert.DeserializeObject<IpFilterSettings>(json, CameraSettings.SerializerSettings) 
               ?? throw new JsonSerializationException("Failed to deserialize IpFilterSettings.");
    }

    public class IpFilterItem
    {
        [JsonProperty("begin")]
        public string Begin { get; set; } = string.Empty;

        [JsonProperty("end")]
        public string End { get; set; } = string.Empty;

        [JsonProperty("des")]
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Parses a single range on its own, throwing rather than returning null.
        /// </summary>
        public static IpFilterItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<IpFilterItem>(json, CameraSettings.SerializerSettings)
                   ?? throw new JsonSerializationException("Failed to deserialize IpFilterItem.");
        }
    }
}
