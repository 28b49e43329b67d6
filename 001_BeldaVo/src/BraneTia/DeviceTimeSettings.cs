/*
 * Holds a device clock as six integer fields with change notification, built from a DateTime or
 * from separate values. Serialize writes it to JSON, and FromJson reads it back with the shared
 * camera serializer settings and never returns null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace BraneTia;

public partial class DeviceTimeSettings : ObservableObject
{
    [ObservableProperty]
    [JsonProperty("year")]
    private int year;

    [ObservableProperty]
    [JsonProperty("month")]
    private int month;

    [ObservableProperty]
    [JsonProperty("day")]
    private int day;

    [ObservableProperty]
    [JsonProperty("hour")]
    private int hour;

    [ObservableProperty]
    [JsonProperty("minute")]
    private int minute;

    [ObservableProperty]
    [JsonProperty("second")]
    private int second;

    public DeviceTimeSettings()
    {

    }

    /// <summary>
    /// Copies the components as they are, with no time-zone conversion; fractional seconds and the
    /// DateTime kind are dropped.
    /// </summary>
    public DeviceTimeSettings(DateTime dt)
    {
        Year = dt.Year;
        Month = dt.Month;
        Day = dt.Day;
        Hour = dt.Hour;
        Minute = dt.Minute;
        Second = dt.Second;
    }

    public DeviceTimeSettings(int year, int month, int day, int hour, int minute, int second)
    {
        Year = year;
        Month = month;
        Day = day;
        Hour = hour;
        Minute = minute;
        Second = second;
    }

    public string Serialize()
    {
        // The lowercase keys come from the attributed private fields and the capitalised keys from
        // the generated properties, so each value starts out twice. Removing the exact lowercase
        // names keeps Year, Month and the rest.
        var jObject = JObject.FromObject(this);
        string[] attrToRemove =
        [
            nameof(Year).ToLower(),
            nameof(Month).ToLower(),
            nameof(Day).ToLower(),
            nameof(Hour).ToLower(),
            nameof(Minute).ToLower(),
            nameof(Second).ToLower()
        ];

        jObject.Descendants().OfType<JProperty>().ToList()
               .Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList()
               .ForEach(attr => attr.Remove());

        return JsonConvert.SerializeObject(jObject);
    }

    public static DeviceTimeSettings FromJson(string json)
    {
        // Blank input or a literal null body yields an all-zero instance instead of throwing.
        return string.IsNullOrWhiteSpace(json) 
            ? new() 
            : JsonConvert.DeserializeObject<DeviceTimeSettings>(json, BeldaVo.CameraSettings.SerializerSettings) ?? new DeviceTimeSettings();
    }
}
