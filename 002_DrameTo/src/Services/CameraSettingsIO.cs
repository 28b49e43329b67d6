/*
 * Holds the fourteen camera settings groups as one JSON-serializable object and reads and writes
 * them as a settings file. Import reads a file and checks that its root is a JSON object. It then
 * deserializes through Converter.Settings and rejects text that is not a JSON object or carries no
 * group at all, raising InvalidDataException with a localized message. Export serializes an
 * instance to a JObject, removes properties from several groups by name in a fixed series of
 * passes, turns port-mapping flags into 1 or 0, and writes indented JSON to a file named from the
 * device id and the local time. The passes find groups by the JSON keys declared on the
 * properties, so those keys and the pass prefixes must stay in step.
 */
using Avalonia;
using BraneTia;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using static System.Collections.Specialized.BitVector32;
using Formatting = Newtonsoft.Json.Formatting;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Runtime.InteropServices;
using BeldaVo;
using Avalonia.Controls;
using NLog.Targets;

namespace DrameTo.Services
{
    // Singleton class
    public class CameraSettingsIO
    {
        // Static instance variable
        private static CameraSettingsIO instance;

        // Constructor
        public CameraSettingsIO(GeneralSettings generalSettings, StreamSettings streamSettings, SensorSettings sensorSettings, NetworkSettings networkSettings,
            PortSettings portSettings, TimeZoneSettings timeZoneSettings, NtpServerSettings ntpSettings, TriggerSettings triggerSettings, UserPrivilegeSettings userSettings,
            OSDSettings osdSettings, CVBSSettings cvbsSettings, PortMappingSettings portMapSettings, IpFilterSettings ipFilterSettings, DDNSSettings ddnsSettings)
        {
            // Stores each group reference as given; any group may be null, and export then writes
            // that key with a null value, which no pruning pass descends into.
            GeneralSettings = generalSettings;
            StreamSettings = streamSettings;
            SensorSettings = sensorSettings;
            NetworkSettings = networkSettings;
            PortSettings = portSettings;
            TimeZoneSettings = timeZoneSettings;
            NtpSettings = ntpSettings;
            TriggerSettings = triggerSettings;
            UserSettings = userSettings;
            OsdSettings = osdSettings;
            CvbsSettings = cvbsSettings;
            PortMapSettings = portMapSettings;
            IpFilterSettings = ipFilterSettings;
            DdnsSettings = ddnsSettings;
        }

        // Constructor
        public CameraSettingsIO()
        {
            // Json.NET uses this public parameterless constructor when deserializing, so any group
            // absent from the file stays null; the all-null check in ImportCameraSettings relies
            // on that.
            GeneralSettings = null;
            StreamSettings = null;
            SensorSettings = null;
            NetworkSettings = null;
            PortSettings = null;
            TimeZoneSettings = null;
            NtpSettings = null;
            TriggerSettings = null;
            UserSettings = null;
            OsdSettings = null;
            CvbsSettings = null;
            PortMapSettings = null;
            IpFilterSettings = null;
            DdnsSettings = null;
        }

        // Public static property to get the singleton instance
        public static CameraSettingsIO Instance
        {
            get
            {
                // Created on first read with the parameterless constructor, so the shared instance
                // starts with no groups; the public constructors still allow separate instances
                // that this property never returns.
                return instance ?? (instance = new CameraSettingsIO());
            }
        }

        /// <summary>
        /// Each key equals its property name; ExportCameraSettings locates groups by these keys
        /// through prefix matches and one direct PortMapSettings lookup, so renaming a key stops
        /// the matching pass from pruning that group without any error.
        /// </summary>
        [JsonProperty("GeneralSettings")]
        public GeneralSettings GeneralSettings { get; set; }

        [JsonProperty("StreamSettings")]
        public StreamSettings StreamSettings { get; set; }

        [JsonProperty("SensorSettings")]
        public SensorSettings SensorSettings { get; set; }

        [JsonProperty("NetworkSettings")]
        public NetworkSettings NetworkSettings { get; set; }

        [JsonProperty("PortSettings")]
        public PortSettings PortSettings { get; set; }

        [JsonProperty("TimeZoneSettings")]
        public TimeZoneSettings TimeZoneSettings { get; set; }

        [JsonProperty("NtpSettings")]
        public NtpServerSettings NtpSettings { get; set; }

        [JsonProperty("TriggerSettings")]
        public TriggerSettings TriggerSettings { get; set; }

        [JsonProperty("UserSettings")]
        public UserPrivilegeSettings UserSettings { get; set; }

        [JsonProperty("OsdSettings")]
        public OSDSettings OsdSettings { get; set; }

        [JsonProperty("CvbsSettings")]
        public CVBSSettings CvbsSettings { get; set; }

        [JsonProperty("PortMapSettings")]
        public PortMappingSettings PortMapSettings { get; set; }

        [JsonProperty("IpFilterSettings")]
        public IpFilterSettings IpFilterSettings { get; set; }

        [JsonProperty("DdnsSettings")]
        public DDNSSettings DdnsSettings { get; set; }
        #region camsettings import/export
        /// <summary>
        /// Uses the shared Converter.Settings rather than default settings; properties absent from
        /// the text keep the null set by the parameterless constructor.
        /// </summary>
        public static CameraSettingsIO FromJson(string json)
        {
            return JsonConvert.DeserializeObject<CameraSettingsIO>(json, Converter.Settings);
        }

        /// <summary>
        /// Looked up through LocalizationManager on every access rather than cached.
        /// </summary>
        private static string NotSettingsFileMessage => DrameTo.Localization.LocalizationManager.Instance["View.SettingsManagementWindow.Msg_NotSettingsFile"];

        public static CameraSettingsIO ImportCameraSettings(string filepath)
        {
            CameraSettingsIO camSettings = new CameraSettingsIO();
            // File.OpenText sits outside the try, so a missing or unreadable file surfaces as its
            // own IO exception, not as the not-a-settings-file message.
            using (StreamReader reader = File.OpenText(filepath))
            {
                using (JsonTextReader jsonReader = new JsonTextReader(reader))
                {
                    try
                    {
                        // The cast throws if the file's root token is not a JSON object, for
                        // example an array. A file that is not valid JSON throws while it is read.
                        JObject jsonObject = (JObject)JToken.ReadFrom(jsonReader);
                        // The round-trip through a string lets the cast above reject a non-object
                        // root before the typed deserialization with Converter.Settings runs.
                        string json = JsonConvert.SerializeObject(jsonObject);
                        camSettings = CameraSettingsIO.FromJson(json);
                    }
                    catch (Exception ex) when (ex is JsonException or InvalidCastException)
                    {
                        // Keeps the parser or cast error as InnerException; exception types other
                        // than these two pass through unchanged.
                        throw new InvalidDataException(NotSettingsFileMessage, ex);
                    }
                }
            }
            // A JSON object holding none of the groups is not a settings file either.
            if (camSettings == null || new object[] { camSettings.GeneralSettings, camSettings.StreamSettings, camSettings.SensorSettings,
                    camSettings.NetworkSettings, camSettings.PortSettings, camSettings.TimeZoneSettings, camSettings.NtpSettings,
                    camSettings.TriggerSettings, camSettings.UserSettings, camSettings.OsdSettings, camSettings.CvbsSettings,
                    camSettings.PortMapSettings, camSettings.IpFilterSettings, camSettings.DdnsSettings }.All(g => g == null))
                throw new InvalidDataException(NotSettingsFileMessage);
            // Reached only with at least one group set; a file holding just an NtpSettings object
            // returns an instance whose other thirteen groups are null, so callers must check each
            // group before use.
            return camSettings;
        }

        public static void ExportCameraSettings(CameraSettingsIO settings, string destinationPath, string devId)
        {
            // Uses Json.NET's default serializer, not Converter.Settings, so the tree carries the
            // JsonProperty keys and a null group appears as a null value.
            JObject camSettingsJson = JObject.FromObject(settings);
            
            // Each pass finds every JProperty in the tree whose name starts with the group key,
            // takes all properties at any depth below it, and removes the matches; here any name
            // beginning with Data goes. The ToList before Remove is needed because removing tokens
            // while Descendants is still enumerating would break the enumeration.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("StreamSettings")).ToList().Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("Data")).ToList().ForEach(attr => attr.Remove());

            string[] attrToRemove = { "Chn", "Stream", "Width", "Height", "VEnc", "Fps", "Bps", "IfInt", "Quality", "BitType", "VEncLevel", "IUnit", "AEnc", "Streamname" };
            
            // Names match exactly and case-sensitively at any depth below StreamSettings, so a
            // nested property with one of these names is removed too, while a differently cased
            // one stays.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("StreamSettings")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            // The same Data-prefix removal as for StreamSettings, applied under NetworkSettings.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("NetworkSettings")).ToList().Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("Data")).ToList().ForEach(attr => attr.Remove());
            
            attrToRemove = new string[] { "Ip", "Dhcp", "Netmask", "Gw", "Dns1", "Dns2", "Netid", "Worktype", "ipproto" };
            
            // Ip is listed again for NtpSettings below; each pass is scoped by its own group
            // prefix, so removing it here does not touch the NTP group.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("NetworkSettings")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "Control", "Tcpav", "Rtsp", "Rtp", "Rtcp", "Register", "Http", "Reserve1", "Reserve2", "Reserve3", "Reserve4", "SslControl" };
           
            // Only these exact names go; any other property under PortSettings is written out.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("PortSettings")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "TimeZone", "DSTOpenFlag", "DSTOffset", "BeginMonth", "BeginWeekly", "BeginTime", "BeginWeekDays", "EndMonth", "EndWeekly", "EndWeekDays", "EndTime" };
            
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("TimeZoneSettings")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "Enable", "Ip", "Port", "Time", "ProtoVer" };
           
            // Enable is also removed in the PortMapSettings and DdnsSettings passes, each confined
            // to its own group's subtree.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("NtpSettings")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "ScheduledSelfClean", "TimedSelfClean", "TimeOneHours", "TimeOneMinutes", "TimeTwoHours", "TimeTwoMinutes", "TimeThreeHours", "TimeThreeMinutes", "TimeInterval" };
           
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("TriggerSettings")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "EnableFlag", "MapMode", "PortMappingList" };
          
            // Removes the PascalCase PortMappingList; because Equals is case-sensitive, the
            // camelCase portMappingList survives and is pruned and converted below.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("PortMapSettings")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "PortName", "OutPort", "OutPortIP", "WorkingFlag", "Enable" };
            
            // Goes three levels deep, through PortMapSettings and then any property starting with
            // portMappingList, and removes the listed PascalCase item fields. The camelCase enable
            // and workingFlag stay for the conversion below.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("PortMapSettings")).ToList().Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("portMappingList")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());
            
            // A direct top-level lookup that runs after the removals; a null or missing group is
            // not a JObject, so the conversion is skipped.
            if(camSettingsJson["PortMapSettings"] is JObject portMapSettings)
            {
                var enableFlag = portMapSettings["enableFlag"];
                if (enableFlag != null)
                {
                    // Only touched when the key exists: true is written as 1 and false as 0.
                    portMapSettings["enableFlag"] = enableFlag.Value<bool>() ? 1 : 0;
                }

                var portMappingList = portMapSettings["portMappingList"] as JArray;
                if(portMappingList != null)
                {
                    // Entries that are not JSON objects are skipped by OfType and left as they
                    // are.
                    foreach(var item in portMappingList.OfType<JObject>())
                    {
                        // Unlike enableFlag, these are written on every object entry: true gives
                        // 1, while false, null or a missing key all give 0, so an entry lacking
                        // enable gains enable set to 0.
                        item["enable"] = item.Value<bool?>("enable") == true ? 1 : 0;
                        item["workingFlag"] = item.Value<bool?>("workingFlag") == true ? 1 : 0;
                    }
                }
            }


            attrToRemove = new string[] { "ActiveDdns", "DdnsProvider" };
            
            // Removes ActiveDdns and DdnsProvider by exact name, while the next passes match
            // ActiveDDNS and DDNSProvider as case-sensitive prefixes, so each pass touches
            // different properties.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("DdnsSettings")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "Enable", "Provider", "Accounts", "DomainName", "Password", "NetCardName" };
           
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("DdnsSettings")).ToList().Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("ActiveDDNS")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "ProviderList" };

            // Removes the PascalCase ProviderList under DDNSProvider, leaving the snake_case
            // provider_list for the next pass.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("DdnsSettings")).ToList().Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("DDNSProvider")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "ProviderId", "ProviderName", "HostName" };
            
            // Four levels deep: DdnsSettings, then DDNSProvider, then provider_list, then the
            // listed names at any depth below it.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("DdnsSettings")).ToList().Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("DDNSProvider")).ToList().Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("provider_list")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            // These are top-level user fields; the property-named copies (Type, ..., UserList) stay.
            // The passes below drop the JSON-named copies inside UserList and its PrivilegeList
            // entries, so each value is in the file once and an import does not add a list twice.
            attrToRemove = new string[] { "type", "camera_id", "ptz_id", "user_list" };
            
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("UserSettings")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "user_name", "password", "group_name", "lock_flag", "lock_time", "multi_login_flag", "desc", "privilege_list" };
          
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("UserSettings")).ToList().Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("UserList")).ToList().Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            attrToRemove = new string[] { "privilege", "description", "has_dev_flag", "all_dev_flag", "dev_list" };
            
            // Unlike the other chains, this one has no ToList between the PrivilegeList filter and
            // Descendants; the single ToList before Remove still collects every match before
            // anything is removed.
            camSettingsJson.Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("UserSettings")).ToList().Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("UserList")).ToList().Descendants().OfType<JProperty>().Where(attr => attr.Name.StartsWith("PrivilegeList")).Descendants().OfType<JProperty>().Where(m => attrToRemove.Any(crit => m.Name.Equals(crit))).ToList().ForEach(attr => attr.Remove());

            // Groups with no pass, namely GeneralSettings, SensorSettings, OsdSettings,
            // CvbsSettings and IpFilterSettings, are written in full.
            string json = JsonConvert.SerializeObject(camSettingsJson, Formatting.Indented);
            DateTime now = DateTime.Now;
            // Local time to the second in yyyyMMdd_HHmmss form, so names for one device sort by
            // time; two exports for the same devId within one second get the same name, and
            // File.WriteAllText overwrites the first.
            string timeStamp = $"{now.ToString("yyyyMMdd_HHmmss")}";
            string jsonFileName = $"CamSettings_{devId}_{timeStamp}.json";
            // The destination directory must already exist, since File.WriteAllText does not
            // create directories; devId goes into the file name unchanged.
            File.WriteAllText(Path.Combine(destinationPath, jsonFileName), json);
        }
        #endregion
    }
}
