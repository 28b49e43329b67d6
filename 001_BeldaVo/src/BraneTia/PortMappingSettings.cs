/*
 * Models port-mapping configuration with change notification and converts it to JSON with
 * camelCase keys and 1 or 0 in place of booleans. FromJson reads with the shared camera serializer
 * settings. Serialize builds a JObject, strips duplicate keys, then rewrites the flags.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Linq;
using BeldaVo;

namespace BraneTia;

public partial class PortMappingSettings : ObservableObject
{
    [ObservableProperty]
    [JsonProperty("enableFlag")]
    private bool enableFlag;

    [ObservableProperty]
    [JsonProperty("mapMode")]
    private int mapMode;

    [ObservableProperty]
    [JsonProperty("portMappingList")]
    private ObservableCollection<PortMappingItem> portMappingList = [];

    public static PortMappingSettings FromJson(string json)
    {
        return JsonConvert.DeserializeObject<PortMappingSettings>(json, CameraSettings.SerializerSettings)
               ?? throw new JsonSerializationException("Failed to deserialize PortMappingSettings.");
    }

    public string Serialize()
    {
        // At this point each value appears twice, including inside every list item: once under the
        // camelCase name from the attributed field and once under the PascalCase name of the
        // generated property.
        var jObject = JObject.FromObject(this);
        var attrToRemove = new[]
            {
                nameof(EnableFlag),
                nameof(MapMode),
                nameof(PortMappingList)
            };
        // Removes the PascalCase top-level copies, including the whole duplicate PortMappingList
        // array, so only the camelCase list is left for the next step.
        jObject.Descendants().OfType<JProperty>().ToList()
               .Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList()
               .ForEach(attr => attr.Remove());

        var portMappingListAttrToRemove = new[]
            {
                nameof(PortMappingItem.PortName), 
                nameof(PortMappingItem.OutPort),
                nameof(PortMappingItem.OutPortIP),
                nameof(PortMappingItem.WorkingFlag), 
                nameof(PortMappingItem.Enable)
            };
        // Within the remaining portMappingList, drops the PascalCase item keys, leaving portName,
        // outPort, outPortIP, workingFlag and enable on each item.
        jObject.Descendants().OfType<JProperty>().ToList()
               .Where(attr => attr.Name.StartsWith("portMappingList")).ToList()
               .Descendants().OfType<JProperty>().ToList()
               .Where(m => portMappingListAttrToRemove.Any(crit => m.Name.Equals(crit))).ToList()
               .ForEach(attr => attr.Remove());

        // Runs after the removals so that only the camelCase key is rewritten; true becomes 1 and
        // false becomes 0.
        var enableFlagProperty = jObject["enableFlag"];
        if (enableFlagProperty != null)
            jObject["enableFlag"] = enableFlagProperty.Value<bool>() ? 1 : 0;

        var portMappingArray = jObject["portMappingList"] as JArray;
        if (portMappingArray != null)
        {
            foreach (var portMapping in portMappingArray.OfType<JObject>())
            {
                // A missing or null flag counts as false. For example, an item with workingFlag
                // true and enable false leaves as workingFlag 1 and enable 0.
                portMapping["enable"] = portMapping.Value<bool?>("enable") == true ? 1 : 0;
                portMapping["workingFlag"] = portMapping.Value<bool?>("workingFlag") == true ? 1 : 0;
            }
        }

        return JsonConvert.SerializeObject(jObject);
    }

    public partial class PortMappingItem : ObservableObject
    {
        [ObservableProperty]
        [JsonProperty("portName")]
        private string portName = string.Empty;

        [ObservableProperty]
        [JsonProperty("outPort")]
        private int outPort;

        [ObservableProperty]
        [JsonProperty("outPortIP")]
        private string outPortIP = string.Empty;

        [ObservableProperty]
        [JsonProperty("workingFlag")]
        private bool workingFlag;

        [ObservableProperty]
        [JsonProperty("enable")]
        private bool enable;

        public static PortMappingItem FromJson(string json)
        {
            return JsonConvert.DeserializeObject<PortMappingItem>(json, CameraSettings.SerializerSettings)
                   ?? throw new JsonSerializationException("Failed to deserialize PortMappingItem.");
        }
    }
}
