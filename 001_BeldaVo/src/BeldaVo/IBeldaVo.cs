/*
 * Declares the abstract contract a device driver implements. Connect takes an address, port and
 * credentials, and Disconnect and IsConnected cover the same session. The Get methods return
 * settings objects. The Apply, Set and other int-returning methods send changes or trigger actions
 * and report a status code, where GeneralError.NO_ERROR means success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using BraneTia;

namespace BeldaVo
{
    public abstract class IBeldaVo
    {
        /// <summary>
        /// 0x3 is not a single bit and ALL is -1, not a combination of the other two, so these
        /// values are not bit flags.
        /// </summary>
        public enum ExportLogType
        {
            SystemLogs = 0x4,
            AlarmLogs = 0x3,
            ALL = -1,
        }

        /// <summary>
        /// The status a driver call returns when it succeeds.
        /// </summary>
        public static class GeneralError
        {
            public const int NO_ERROR = 0;
        }

        /// <summary>
        /// The port is a ushort, so callers must fit it into 0 to 65535; this method reports
        /// success as a bool rather than a status code.
        /// </summary>
        public abstract bool Connect(string ip, ushort port, string uname, string passwd);
        public abstract bool Disconnect();
        public abstract bool IsConnected();

        public abstract int Reboot(int channel);
        public abstract int ResetToFactory(int channel, int type);
        public abstract int UpdateFirmware(string path);

        public abstract CameraSettings GetCameraSettings(int channel);
        public abstract GeneralSettings GetGeneralSettings();
        public abstract StreamSettings GetStreamSettings(int channel);
        /// <summary>
        /// The Item getters return a single entry, chosen by channel and itemId, whose type is
        /// nested in StreamSettings or TimeZoneCapabilities.
        /// </summary>
        public abstract StreamSettings.StreamSettingsItem GetStreamSettingsItem(int channel, int itemId);
        public abstract VideoCapabilities GetVideoCapabilities(int channel);
        public abstract SensorSettings GetSensorSettings(int channel);
        public abstract PortSettings GetPortSettings();
        public abstract NetworkSettings GetNetworkSettings(int channel);
        public abstract TimeZoneCapabilities GetTimeZoneCapabilities(int channel);
        public abstract TimeZoneCapabilities.TimeZoneCapabilitiesItem GetTimeZoneCapabilitiesItem(int channel, int itemId);
        public abstract TimeZoneSettings GetTimeZoneSettings();
        public abstract DeviceTimeSettings GetDeviceTime();
        public abstract NtpServerSettings GetNtpServerSettings();
        public abstract OSDSettings GetOSDSettings();
        public abstract UserPrivilegeSettings GetUserPrivilegeSettings();
        public abstract UserPrivilegeSettings.User GetCurrentUser();

        public abstract int ModifyUser(UserPrivilegeSettings.User user);
        public abstract int AddUser(UserPrivilegeSettings.User user);
        public abstract int DeleteUser(UserPrivilegeSettings.User user);
        public abstract int ApplyNtpServerSettings(NtpServerSettings settings);
        public abstract int SetDeviceTime(DeviceTimeSettings settings);
        /// <summary>
        /// Takes a whole GeneralSettings object, even though the method name refers only to the
        /// device name.
        /// </summary>
        public abstract int SetDeviceName(GeneralSettings settings);
        public abstract int ApplyCameraSettings(CameraSettings settings);
        public abstract int ApplyStreamSettings(StreamSettings settings);
        /// <summary>
        /// Unlike GetStreamSettingsItem, this takes no channel or item id, so the item object is
        /// its only input.
        /// </summary>
        public abstract int ApplyStreamSettingsItem(StreamSettings.StreamSettingsItem settings);
        public abstract int ApplySensorSettings(SensorSettings settings);
        public abstract int ApplyPortSettings(PortSettings settings);
        public abstract int ApplyNetworkSettings(NetworkSettings settings);
        public abstract int ApplyTimeZoneSettings(TimeZoneSettings settings);
        public abstract int ChangePassword(string oldPasswd, string newPasswd);
        public abstract int IssueManualTrigger(int channel);
        public abstract int ApplyOSDSettings(OSDSettings settings);

        public abstract CVBSSettings GetCVBSSettings();
        public abstract int ApplyCvbsSettings(CVBSSettings settings);
        public abstract PortMappingSettings GetPortMappingSettings();
        public abstract int ApplyPortMappingSettings(PortMappingSettings settings);
        public abstract IpFilterSettings GetIpFilterSettings();
        public abstract int SetIpFilterSettings(IpFilterSettings settings);
        public abstract DDNSSettings GetDdnsSettings();
        /// <summary>
        /// Reading returns a DDNSSettings, but writing takes only its nested ActiveDDNSSettings, so
        /// the two calls are not a symmetric round trip.
        /// </summary>
        public abstract int SetDdnsSettings(DDNSSettings.ActiveDDNSSettings settings);
        /// <summary>
        /// Takes the device id as a string together with one ExportLogType value, and returns a
        /// status code.
        /// </summary>
        public abstract int ExportCameraLogs(string deviceId, ExportLogType logType);

    }
}
