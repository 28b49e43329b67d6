using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Provides methods to save and restore user privilege settings to and from the camera.
/// </summary>
namespace BeldaVo  // Keep a wrapper namespace for isolation purposes.
{
    /// <summary>
    /// Represents the privileges of registered users.
    /// </summary>
    public partial class UserPrivilegeSettings : ObservableObject
    {
        /// <summary>
        /// Deserializes a JSON string to an UserPrivilegeSettings object.
        /// </summary>
        public static UserPrivilegeSettings FromJson(string json)
        {
            // Returns the object only when the JSON parses to a non-null value. The literal "null"
            // makes DeserializeObject return null, which is turned into an exception here, so
            // callers never get a null object back.
            return JsonConvert.DeserializeObject<UserPrivilegeSettings>(json, CameraSettings.SerializerSettings) 
                ?? throw new JsonSerializationException("Failed to deserialize UserPrivilegeSettings.");
        }

        /// <summary>
        /// Customizes how the UserPrivilegeSettings object is serialized as a JSON string.
        /// </summary>
        public string Serialize()
        {
            // This uses the default JsonSerializer, not CameraSettings.SerializerSettings, so
            // serializer options applied in FromJson are not applied on this path.
            JObject jo = JObject.FromObject(this);
            // FromObject writes each field under its JsonProperty name and again under the C#
            // property name the toolkit generates. Matching below is exact and case-sensitive on
            // those C# names, so only the device's names are left.
            string[] attrToRemove = { "Type", "CameraId", "PtzId", "UserList", "UserName", "Password", "GroupName", "LockFlag", "LockTime",
                                      "MultiLoginFlag", "Desc", "PrivilegeList", "Privilege", "Description", "HasDevFlag", "AllDevFlag", "DevList" };

            // Descendants walks the whole tree, so a property with one of these names is removed
            // at any nesting depth, not only at the top level. The matches are copied into a list
            // before anything is removed, because removing a JProperty while Descendants is still
            // being enumerated would break the enumeration.
            jo.Descendants().OfType<JProperty>().ToList()   // From content to property.
                .Where(m => attrToRemove.Any(crit => m.Name.Equals(crit)))  // Find the property to be removed.
                .ToList().ForEach(attr => attr.Remove());   // Remove the properties that match the criteria.

            // The output is built from the pruned JObject, so any removed property is absent from
            // the JSON rather than written as null or as a default value.
            return JsonConvert.SerializeObject(jo);
        }

        /// <summary>
        /// Represents the type of privilege. 34 - Local login verification. 35 - Local device control. 36 - Local operation authority lock time.
        /// [Settable]
        /// </summary>
        [ObservableProperty]
        [JsonProperty(PropertyName = "type")]
        private int type;

        /// <summary>
        /// Represents the camera channel.
        /// [Settable]
        /// </summary>
        [ObservableProperty]
        [JsonProperty(PropertyName = "camera_id")]
        private int cameraId;

        /// <summary>
        /// Represents the ptz channel.
        /// [Settable]
        /// </summary>
        [ObservableProperty]
        [JsonProperty(PropertyName = "ptz_id")]
        private int ptzId;

        /// <summary>
        /// Represents the list of user data.
        /// [Settable]
        /// </summary>
        [ObservableProperty]
        [JsonProperty(PropertyName = "user_list")]
        private List<User> userList = new List<User>{};

        /// <summary>
        /// Represents the user data in the list.
        /// </summary>
        public partial class UserListData : ObservableObject
        {
            /// <summary>
            /// Deserializes a JSON string to an UserListData object.
            /// </summary>
            public static UserListData FromJson(string json)
            {
                // Same rule as the outer FromJson: a JSON "null" becomes an exception, and
                // malformed input fails inside Newtonsoft.Json before reaching this check.
                return JsonConvert.DeserializeObject<UserListData>(json, CameraSettings.SerializerSettings)
                    ?? throw new JsonSerializationException("Failed to deserialize UserListData.");
            }

            /// <summary>
            /// Represents the list of user data.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "user_list")]
            private List<User> userList = new List<User>{};
        }

        // Inner class definition
        /// <summary>
        /// Defines a particular user.
        /// </summary>
        public partial class User : ObservableObject
        {
            /// <summary>
            /// Stores the arguments as given, with no validation. Empty strings, negative lock
            /// values and a null privilegeList are all accepted.
            /// </summary>
            public User(string uname, string password, string privilegeLevel, int lockFlag, int lockTime, int multiLoginFlag, string desc, List<PrivilegeInfo> privilegeList)
            {
                // Assigning through the generated properties instead of the backing fields raises
                // PropertyChanged for each value during construction.
                UserName   = uname;
                Password   = password;
                // The privilegeLevel argument is written to GroupName, which serializes as
                // "group_name".
                GroupName  = privilegeLevel;
                LockFlag   = lockFlag;
                LockTime   = lockTime;
                MultiLoginFlag = multiLoginFlag;
                Desc       = desc;
                // The caller's list instance is stored, not a copy, so later changes the caller
                // makes to that list show up in this user.
                PrivilegeList = privilegeList;
            }

            /// <summary>
            /// Represents the username.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "user_name")]
            private string userName = string.Empty;

            /// <summary>
            /// Represents the Password.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "password")]
            private string password = string.Empty;

            /// <summary>
            /// Represents the privilege level.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "group_name")]
            private string groupName = string.Empty;

            /// <summary>
            /// Represents whether the account is subject to a lockout rule based on the number of failed attempts.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "lock_flag")]
            private int lockFlag;

            /// <summary>
            /// Represents the duration of remaining lockout upon exceeding the limit of failed login attempts.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "lock_time")]
            private int lockTime;

            /// <summary>
            /// Represents whether mutliple logins to the same account is allowed.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "multi_login_flag")]
            private int multiLoginFlag;

            /// <summary>
            /// Represents comments on the account. Usually empty.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "desc")]
            private string desc = string.Empty;

            /// <summary>
            /// Represents the list of privilege that the user is allowed to do.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "privilege_list")]
            private List<PrivilegeInfo> privilegeList = new List<PrivilegeInfo>{};

            /// <summary>
            /// Parameterless constructor used when Newtonsoft.Json creates instances during
            /// deserialization.
            /// </summary>
            public User()
            {
                // Replaces the list the field initializer already created, so a new User always
                // starts with an empty, non-null privilege list.
                PrivilegeList = new List<PrivilegeInfo>{};
            }
        }

        // Inner class definition
        public partial class PrivilegeInfo : ObservableObject
        {
            /// <summary>
            /// Stores the arguments as given, with no validation. The devList instance is kept by
            /// reference, and null is accepted.
            /// </summary>
            public PrivilegeInfo(string code, string desc, int hasDevFlag, int allDevFlag, List<int> devList)
            {
                Privilege = code;
                Description = desc;
                HasDevFlag = hasDevFlag;
                AllDevFlag = allDevFlag;
                // DevList is stored whatever HasDevFlag and AllDevFlag say; nothing here keeps the
                // three values consistent with one another.
                DevList = devList;
            }

            /// <summary>
            /// Represents the privilege as expressed in 36 characters.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "privilege")]
            private string privilege = string.Empty;

            /// <summary>
            /// Represents the description of the privilege.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "description")]
            private string description = string.Empty;

            /// <summary>
            /// Represents whether there is a device list.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "has_dev_flag")]
            private int hasDevFlag;

            /// <summary>
            /// Represents whether to apply to all devices.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "all_dev_flag")]
            private int allDevFlag;

            /// <summary>
            /// Represents the list of devices the user is allowed to operate. Takes effect only if "has_dev_flag" is 1. Take note that we're not operating with IP, but IDs.
            /// [Settable]
            /// </summary>
            [ObservableProperty]
            [JsonProperty(PropertyName = "dev_list")]
            private List<int> devList = new List<int>{};

            /// <summary>
            /// Parameterless constructor used when Newtonsoft.Json creates instances during
            /// deserialization.
            /// </summary>
            public PrivilegeInfo()
            {
                // Replaces the list the field initializer already created, so a new PrivilegeInfo
                // always starts with an empty, non-null device list.
                DevList = new List<int>{};
            }
        }
    }
}
