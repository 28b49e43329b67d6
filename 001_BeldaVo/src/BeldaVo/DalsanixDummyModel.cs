/*
 * Stands in for a device connection by overriding IBeldaVo's operations without any I/O. Getters
 * parse fixed JSON literals through each settings type's FromJson, and apply or set commands
 * report success without storing anything. A private handle and a connected flag are the only
 * state: Connect sets them, Disconnect clears them, and most other methods read IsConnected first.
 * Two conventions follow from that check: getters throw FailedToCommunicateException when
 * disconnected, while commands return -1 when disconnected and 0 otherwise. The OSD, CVBS, port
 * mapping, IP filter, DDNS and log export methods skip the check and return empty objects or 0 in
 * any state.
 */
using System;
using System.Collections.Generic;
using BraneTia;

namespace BeldaVo
{
    public class DalsanixDummyModel : IBeldaVo
    {
        /// <summary>
        /// Nonzero means connected. Connect assigns a fixed nonzero value and Disconnect resets it
        /// to 0. The connected flag is always recomputed from this field, so the two cannot
        /// disagree.
        /// </summary>
        private uint handle = 0; // handle to connect to device
        /// <summary>
        /// Holds the result of handle != 0 and is what IsConnected reports. It starts false, so
        /// every guarded getter throws and every guarded command returns -1 until Connect has run.
        /// </summary>
        private bool connected = false;

        #region generic commands
        /// <summary>
        /// Ignores all four arguments, so any address, port or credentials succeed and no
        /// LoginException can arise. It returns true because handle becomes 1000 and connected is
        /// then computed as 1000 != 0.
        /// </summary>
        public override bool Connect(string ip, ushort port, string uname, string passwd)
        {
            handle = 1000; // sure, that'll do
            connected = handle != 0;
            return connected;
        }

        /// <summary>
        /// Returns the new connection state, not a success flag. After handle is zeroed, connected
        /// becomes false, so a successful disconnect returns false.
        /// </summary>
        public override bool Disconnect()
        {
            handle = 0;
            connected = handle != 0;
            return connected;
        }

        /// <summary>
        /// Literally nothing to implement
        /// </summary>
        /// <returns></returns>
        public override OSDSettings GetOSDSettings()
        {
            // Like the CVBS, port mapping, IP filter and DDNS methods near the end, the two OSD
            // methods skip the connection check. They return a default-constructed object or 0
            // whether or not Connect has run.
            return new OSDSettings();
        }

        /// <summary>
        /// Literally nothing to implement
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override int ApplyOSDSettings(OSDSettings settings)
        {
            return 0;
        }

        /// <summary>
        /// Literally nothing to implement
        /// </summary>
        /// <returns></returns>
        public override bool IsConnected()
        {
            return connected;
        }

        /// <summary>
        /// Assume success
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public override int Reboot(int channel)
        {
            // Reboot, ResetToFactory and UpdateFirmware share this shape: -1 before Connect and 0
            // after. The channel, type and path arguments are never read.
            if (!IsConnected()) return -1;
            return 0;
        }

        /// <summary>
        /// Assume success
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public override int ResetToFactory(int channel, int type)
        {
            if (!IsConnected()) return -1;
            return 0;
        }

        /// <summary>
        /// Assume success
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public override int UpdateFirmware(string path)
        {
            if (!IsConnected()) return -1;
            return 0;
        }

        /// <summary>
        /// Aggregation of all general camera settings
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public override CameraSettings GetCameraSettings(int channel)
        {
            // Object initializers run in order, so when disconnected GetGeneralSettings throws
            // first and its message is the one the caller sees; no partly filled CameraSettings is
            // returned. GetGeneralSettings takes no channel, so only the stream and capability
            // fetches receive it.
            return new CameraSettings
            {
                GeneralSettings = GetGeneralSettings(),
                StreamSettings = GetStreamSettings(channel),
                VideoCapabilities = GetVideoCapabilities(channel),
            };
        }

        /// <summary>
        /// Execute command for general settings of the camera
        /// For dummy assume all data is present
        /// </summary>
        /// <returns></returns>
        public override GeneralSettings GetGeneralSettings()
        {
            // Getters throw instead of returning a code because their return value carries the
            // data. Callers of any guarded getter must be ready to catch
            // FailedToCommunicateException.
            if (!IsConnected())
                throw new FailedToCommunicateException("General settings fetch failed (no connection)");
            
            // The literal is parsed on every call. DeviceName in it is empty, and SetDeviceName
            // stores nothing, so a name applied through ApplyCameraSettings is not seen by a later
            // call here.
            return GeneralSettings.FromJson("{\"DeviceId\":\"1B2F11\",\"DeviceType\":1,\"DeviceStyle\":\"\",\"DeviceName\":\"\",\"DeviceIP\":\"192.168.0.120\",\"DevicePort\":30001,\"MACAddr\":\"00:1C:27:1B:2F:11\",\"ManufacturerName\":\"Northwind Imaging Inc.\",\"ManufacturerId\":\"272\",\"ProductModel\":\"ToughEye\",\"SN\":\"001C271B2F11\",\"SoftWareInfo\":\"v3.6.0804.1004.272.0.11.12.24\",\"HardWareInfo\":\"V060302_1\"}");
        }

        /// <summary>
        /// Execute command for stream settings of the camera
        /// For dummy assume all data is present
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public override StreamSettings GetStreamSettings(int channel)
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("Stream settings fetch failed (no connection)");

            // The channel argument is ignored, and the result always holds three entries, streams
            // 1 to 3, all with chn 1. Stream 1 at 1920x1080, 30 fps and bps 4096 falls inside the
            // 1920x1080 limits that GetVideoCapabilities lists for stream 1 (1 to 60 fps, 500 to
            // 12000 bps). Stream 2 at 704x480 with bps 1500 falls inside its 100 to 6000 range.
            return StreamSettings.FromJson("{\"data\":[{\"chn\":1,\"stream\":1,\"width\":1920,\"height\":1080,\"v_enc\":1,\"fps\":30,\"bps\":4096,\"if_int\":60,\"quality\":9,\"bit_type\":2,\"v_enc_level\":3,\"i_unit\":2,\"a_enc\":102,\"streamname\":\"stream1\"},{\"chn\":1,\"stream\":2,\"width\":704,\"height\":480,\"v_enc\":8,\"fps\":30,\"bps\":1500,\"if_int\":60,\"quality\":5,\"bit_type\":1,\"v_enc_level\":2,\"i_unit\":2,\"a_enc\":102,\"streamname\":\"stream2\"},{\"chn\":1,\"stream\":3,\"width\":352,\"height\":240,\"v_enc\":8,\"fps\":12,\"bps\":256,\"if_int\":30,\"quality\":5,\"bit_type\":1,\"v_enc_level\":2,\"i_unit\":2,\"a_enc\":102,\"streamname\":\"stream3\"}]}");
        }

        /// <summary>
        /// Execute command for specific stream item settings of the camera
        /// For dummy don't bother, assume all data is present
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public override StreamSettings.StreamSettingsItem GetStreamSettingsItem(int channel, int itemId)
        {
            // No connection check precedes this, so the fixed item comes back even before Connect,
            // and both channel and itemId are ignored. The item carries stream 1 and the same
            // size, fps and bps as stream 1 in GetStreamSettings, but its v_enc, quality, bit_type
            // and v_enc_level values differ, so the two results do not compare equal field by
            // field.
            return StreamSettings.StreamSettingsItem.FromJson("{\"chn\":1,\"stream\":1,\"width\":1920,\"height\":1080,\"v_enc\":8,\"fps\":30,\"bps\":4096,\"if_int\":60,\"quality\":5,\"bit_type\":1,\"v_enc_level\":1,\"i_unit\":2,\"a_enc\":102,\"streamname\":\"stream1\"}");
        }

        /// <summary>
        /// Execute command for video capabilities of the camera
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public override VideoCapabilities GetVideoCapabilities(int channel)
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("Video capabilities fetch failed (no connection)");

            // The channel argument is ignored. The literal lists one channel with base streams 1
            // to 3, and each stream offers H265, H264 and MJPEG entries with per-resolution fps,
            // bps, quality and interval limits. Stream 1 offers 1920x1080 and 1280x720, while
            // streams 2 and 3 offer smaller sizes down to 320x240. MJPEG entries cap fps at 12 and
            // set both interval limits to 0. A separate entry adds stream 4, whose source streams
            // are given as the string "1,2".
            return VideoCapabilities.FromJson("{\"video_cap_list\":[{\"channel_id\":1,\"roi_cap\":{\"support_enable\":1,\"max_num\":8,\"max_scale\":50,\"max_level\":5,\"roi_level_qp_list\":[{\"level\":1,\"qp\":-7},{\"level\":2,\"qp\":-9},{\"level\":3,\"qp\":-10},{\"level\":4,\"qp\":-12},{\"level\":5,\"qp\":-14}]},\"base_stream_list\":[{\"stream_id\":1,\"encoder_param\":[{\"en_type\":8,\"en_name\":\"H265\",\"encode_level_list\":[{\"encoder_level\":2}],\"base_cap\":[{\"size\":\"1920x1080\",\"width\":1920,\"height\":1080,\"max_fps\":60,\"min_fps\":1,\"max_bps\":12000,\"min_bps\":500,\"max_qul\":9,\"min_qul\":1,\"max_inval\":180,\"min_inval\":1},{\"size\":\"1280x720\",\"width\":1280,\"height\":720,\"max_fps\":60,\"min_fps\":1,\"max_bps\":8000,\"min_bps\":200,\"max_qul\":9,\"min_qul\":1,\"max_inval\":180,\"min_inval\":1}]},{\"en_type\":1,\"en_name\":\"H264\",\"encode_level_list\":[{\"encoder_level\":1},{\"encoder_level\":2},{\"encoder_level\":3}],\"base_cap\":[{\"size\":\"1920x1080\",\"width\":1920,\"height\":1080,\"max_fps\":60,\"min_fps\":1,\"max_bps\":12000,\"min_bps\":500,\"max_qul\":9,\"min_qul\":1,\"max_inval\":180,\"min_inval\":1},{\"size\":\"1280x720\",\"width\":1280,\"height\":720,\"max_fps\":60,\"min_fps\":1,\"max_bps\":8000,\"min_bps\":200,\"max_qul\":9,\"min_qul\":1,\"max_inval\":180,\"min_inval\":1}]},{\"en_type\":2,\"en_name\":\"MJPEG\",\"encode_level_list\":[{\"encoder_level\":0}],\"base_cap\":[{\"size\":\"1920x1080\",\"width\":1920,\"height\":1080,\"max_fps\":12,\"min_fps\":1,\"max_bps\":12000,\"min_bps\":8000,\"max_qul\":9,\"min_qul\":1,\"max_inval\":0,\"min_inval\":0},{\"size\":\"1280x720\",\"width\":1280,\"height\":720,\"max_fps\":12,\"min_fps\":1,\"max_bps\":9000,\"min_bps\":5000,\"max_qul\":9,\"min_qul\":1,\"max_inval\":0,\"min_inval\":0}]}]},{\"stream_id\":2,\"encoder_param\":[{\"en_type\":8,\"en_name\":\"H265\",\"encode_level_list\":[{\"encoder_level\":2}],\"base_cap\":[{\"size\":\"D1\",\"width\":704,\"height\":480,\"max_fps\":30,\"min_fps\":1,\"max_bps\":6000,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"VGA\",\"width\":640,\"height\":480,\"max_fps\":30,\"min_fps\":1,\"max_bps\":3000,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"640x360\",\"width\":640,\"height\":360,\"max_fps\":30,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"CIF\",\"width\":352,\"height\":240,\"max_fps\":30,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"QVGA\",\"width\":320,\"height\":240,\"max_fps\":30,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1}]},{\"en_type\":1,\"en_name\":\"H264\",\"encode_level_list\":[{\"encoder_level\":1},{\"encoder_level\":2},{\"encoder_level\":3}],\"base_cap\":[{\"size\":\"D1\",\"width\":704,\"height\":480,\"max_fps\":30,\"min_fps\":1,\"max_bps\":6000,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"VGA\",\"width\":640,\"height\":480,\"max_fps\":30,\"min_fps\":1,\"max_bps\":3000,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"640x360\",\"width\":640,\"height\":360,\"max_fps\":30,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"CIF\",\"width\":352,\"height\":240,\"max_fps\":30,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"QVGA\",\"width\":320,\"height\":240,\"max_fps\":30,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1}]},{\"en_type\":2,\"en_name\":\"MJPEG\",\"encode_level_list\":[{\"encoder_level\":0}],\"base_cap\":[{\"size\":\"D1\",\"width\":704,\"height\":480,\"max_fps\":12,\"min_fps\":1,\"max_bps\":6000,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":0,\"min_inval\":0},{\"size\":\"VGA\",\"width\":640,\"height\":480,\"max_fps\":12,\"min_fps\":1,\"max_bps\":3000,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":0,\"min_inval\":0},{\"size\":\"640x360\",\"width\":640,\"height\":360,\"max_fps\":12,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":0,\"min_inval\":0},{\"size\":\"CIF\",\"width\":352,\"height\":240,\"max_fps\":12,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":0,\"min_inval\":0},{\"size\":\"QVGA\",\"width\":320,\"height\":240,\"max_fps\":12,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":0,\"min_inval\":0}]}]},{\"stream_id\":3,\"encoder_param\":[{\"en_type\":8,\"en_name\":\"H265\",\"encode_level_list\":[{\"encoder_level\":2}],\"base_cap\":[{\"size\":\"VGA\",\"width\":640,\"height\":480,\"max_fps\":30,\"min_fps\":1,\"max_bps\":3000,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"CIF\",\"width\":352,\"height\":240,\"max_fps\":30,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"QVGA\",\"width\":320,\"height\":240,\"max_fps\":30,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1}]},{\"en_type\":1,\"en_name\":\"H264\",\"encode_level_list\":[{\"encoder_level\":1},{\"encoder_level\":2},{\"encoder_level\":3}],\"base_cap\":[{\"size\":\"VGA\",\"width\":640,\"height\":480,\"max_fps\":30,\"min_fps\":1,\"max_bps\":3000,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"CIF\",\"width\":352,\"height\":240,\"max_fps\":30,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1},{\"size\":\"QVGA\",\"width\":320,\"height\":240,\"max_fps\":30,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":90,\"min_inval\":1}]},{\"en_type\":2,\"en_name\":\"MJPEG\",\"encode_level_list\":[{\"encoder_level\":0}],\"base_cap\":[{\"size\":\"VGA\",\"width\":640,\"height\":480,\"max_fps\":12,\"min_fps\":1,\"max_bps\":3000,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":0,\"min_inval\":0},{\"size\":\"CIF\",\"width\":352,\"height\":240,\"max_fps\":12,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":0,\"min_inval\":0},{\"size\":\"QVGA\",\"width\":320,\"height\":240,\"max_fps\":12,\"min_fps\":1,\"max_bps\":1500,\"min_bps\":100,\"max_qul\":9,\"min_qul\":1,\"max_inval\":0,\"min_inval\":0}]}]}],\"svc_stream_cap_list\":[{\"stream_id\":4,\"src_stream_id\":\"1,2\",\"divisor\":\"1,2,3,4\"}]}]}");
        }

        /// <summary>
        /// Execute command for sensor settings of the camera
        /// For dummy assume all data is present
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public override SensorSettings GetSensorSettings(int channel)
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("Sensor Settings fetch failed (no connection)");

            // The channel argument is ignored, and channel_id in the result is always 0. The param
            // field is one string of parenthesised number pairs, left for SensorSettings to
            // interpret.
            return SensorSettings.FromJson("{\"channel_id\":0,\"param\":\"(8000,0)(8001,0)(8002,0)(8003,24)(8004,0)(34,50)(2337,50)(2353,50)(2321,50)(176,1)(2384,0)(2385,0)(96,4)(16,0)(49,22)(50,8)(65,50)(66,50)(768,0)(770,0)(771,0)(144,0)(149,18)(150,0)(151,6)(152,0)(147,5)(145,70)(146,30)(2304,1)(2305,1)(2306,50)(2307,50)(2308,1)(2309,1)(2312,50)(2313,50)(2368,0)(2369,50)(112,0)(113,50)(128,0)(130,50)(2416,0)(2400,0)(2401,50)\"}");
        }

        /// <summary>
        /// Execute command to set the device name for the camera
        /// For dummy, assume success
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override int SetDeviceName(GeneralSettings settings)
        {
            // The settings argument is not read, so no device name is kept anywhere in this class.
            if (!IsConnected()) return -1;
            return 0;
        }

        /// <summary>
        /// Aggregation of all apply settings/operations by camera
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override int ApplyCameraSettings(CameraSettings settings)
        {
            // This check runs before settings is touched, so a disconnected call returns -1 even
            // when settings is null.
            if (!IsConnected())
                return -1;

            // Only the ApplyStreamSettings result decides the return value. Sensor, port, network
            // and time settings are not applied by this aggregate.
            SetDeviceName(settings.GeneralSettings);
            return ApplyStreamSettings(settings.StreamSettings);
        }

        /// <summary>
        /// Execute command for stream settings of the camera
        /// For dummy, assume success
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override int ApplyStreamSettings(StreamSettings settings)
        {
            if (!IsConnected())
                return -1;

            int rv = 0;
            // Applies items in array order and stops at the first nonzero result, reporting -1.
            // For example, three items that each return 0 leave rv at 0. An empty Data array skips
            // the loop and also returns 0. A null Data array throws NullReferenceException.
            for (int i = 0; i < settings.Data.Length; i++)
            {
                rv = ApplyStreamSettingsItem(settings.Data[i]);
                if (rv != 0)
                    return -1;
            }

            return rv;
        }

        /// <summary>
        /// Apply a given stream settings item for a camera
        /// For dummy, assume success
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override int ApplyStreamSettingsItem(StreamSettings.StreamSettingsItem settings)
        {
            if (!IsConnected())
                return -1;

            return 0;
        }

        /// <summary>
        /// Execute command to set sensor speed on the camera
        /// For dummy, assume success
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override int ApplySensorSettings(SensorSettings settings)
        {
            if (!IsConnected())
                return -1;

            return 0;
        }

        /// <summary>
        /// Change passwd of a specific user
        /// For dummy, assume success
        /// </summary>
        /// <param name="oldPasswd"></param>
        /// <param name="newPasswd"></param>
        /// <returns></returns>
        public override int ChangePassword(string oldPasswd, string newPasswd)
        {
            // Neither password is compared or checked, so once connected this always returns 0 and
            // no ChangePasswordException arises.
            if (!IsConnected())
                return -1;

            string data = "{" + String.Format("\"oldPassword\":\"{0:s}\",\"newPassword\":\"{1:s}\"", oldPasswd, newPasswd) + "}";

            return 0;
        }

        /// <summary>
        /// Issues a manual trigger
        /// For dummy, assume success
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public override int IssueManualTrigger(int channel)
        {
            if (!IsConnected())
                return -1;

            return 0;
        }

        /// <summary>
        /// Get ports for camera
        /// For dummy assume all data is present
        /// </summary>
        /// <returns></returns>
        public override PortSettings GetPortSettings()
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("Port settings fetch failed (no connection)");

            // These port numbers never change, because ApplyPortSettings only checks the
            // connection and discards its argument.
            return PortSettings.FromJson("{\"ControlPort\":30001,\"TCPAVPort\":30001,\"RTSPPort\":554,\"RTPPort\":555,\"RTCPPort\":556,\"RegisterPort\":30005,\"HttpPort\":80,\"ReservePort1\":8080,\"ReservePort2\":8081,\"ReservePort3\":8082,\"ReservePort4\":8083,\"SslControlPort\":0}");
        }

        /// <summary>
        /// Get network settings for camera
        /// For dummy assume all data is present
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public override NetworkSettings GetNetworkSettings(int channel)
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("Network settings fetch failed (no connection)");
            
            // The channel argument is ignored, and the data array always holds exactly one network
            // entry.
            return NetworkSettings.FromJson("{\"data\":[{\"ip\":\"192.168.0.120\",\"dhcp\":true,\"netmask\":\"255.255.255.0\",\"gw\":\"192.168.0.1\",\"dns1\":\"192.168.0.1\",\"dns2\":\"192.168.0.2\",\"netid\":1,\"worktype\":0,\"ipproto\":\"IPv4\"}]}");
        }

        /// <summary>
        /// For dummy, assume success
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override int ApplyPortSettings(PortSettings settings)
        {
            // From here on, apply and set methods only check the connection and never read their
            // argument. A following Get therefore returns the same fixed values as before.
            if (!IsConnected())
                return -1;

            return 0;
        }

        /// <summary>
        /// For dummy, assume success
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override int ApplyNetworkSettings(NetworkSettings settings)
        {
            if (!IsConnected())
                return -1;

            return 0;
        }

        public override TimeZoneCapabilities GetTimeZoneCapabilities(int channel)
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("Timezone capabilities fetch failed (no connection)");

            // The list holds a single entry with TimeZoneID 0. GetTimeZoneCapabilitiesItem returns
            // that same entry for any channel and itemId.
            return TimeZoneCapabilities.FromJson("{\"TimeZoneAbility\":[{\"TimeZoneID\":0,\"TimeZoneName\":\"(GMT-12:00) International Date Line West\",\"DSTTimeZoneAbbreviation\":\"\",\"STDTimeZoneAbbreviation\":\"GMT12\"}]}");
        }

        public override TimeZoneCapabilities.TimeZoneCapabilitiesItem GetTimeZoneCapabilitiesItem(int channel, int itemId)
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("Timezone capabilities fetch failed (no connection)");

            return TimeZoneCapabilities.TimeZoneCapabilitiesItem.FromJson("{\"TimeZoneID\":0,\"TimeZoneName\":\"(GMT-12:00) International Date Line West\",\"DSTTimeZoneAbbreviation\":\"\",\"STDTimeZoneAbbreviation\":\"GMT12\"}");
        }

        public override TimeZoneSettings GetTimeZoneSettings()
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("Timezone settings fetch failed (no connection)");

            // These values are fixed; ApplyTimeZoneSettings does not change them.
            return TimeZoneSettings.FromJson("{\"TimeZone\":85,\"DSTOpenFlag\":false,\"DSTOffset\":0,\"BeginMonth\":3,\"BeginWeekly\":5,\"BeginWeekDays\":0,\"BeginTime\":60,\"EndMonth\":10,\"EndWeekly\":5,\"EndWeekDays\":0,\"EndTime\":120}");
        }

        public override int ApplyTimeZoneSettings(TimeZoneSettings settings)
        {
            if (!IsConnected())
                return -1;

            return 0;
        }

        public override DeviceTimeSettings GetDeviceTime()
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("Device time fetch failed (no connection)");

            // Returns a fixed timestamp rather than the host clock, so repeated calls give the
            // same time and SetDeviceTime has no effect on it.
            return DeviceTimeSettings.FromJson("{\"Year\":2019,\"Month\":9,\"Day\":30,\"Hour\":16,\"Minute\":40,\"Second\":33}");
        }

        public override int SetDeviceTime(DeviceTimeSettings settings)
        {
            if (!IsConnected())
                return -1;

            return 0;
        }

        public override NtpServerSettings GetNtpServerSettings()
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("NTP server settings fetch failed (no connection)");

            // These NTP values are fixed, and ApplyNtpServerSettings does not store changes to
            // them.
            return NtpServerSettings.FromJson("{\"ip\":\"192.168.0.120\",\"port\":0,\"enable\":0,\"proto_ver\":0,\"time\":0}");
        }

        public override int ApplyNtpServerSettings(NtpServerSettings settings)
        {
            if (!IsConnected())
                return -1;

            return 0;
        }

        public override UserPrivilegeSettings GetUserPrivilegeSettings()
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("User privilege settings fetch failed (no connection)");

            // The user list is empty. The user that GetCurrentUser builds does not appear in it.
            return UserPrivilegeSettings.FromJson("{\"user_list\":[]}");
        }

        public override UserPrivilegeSettings.User GetCurrentUser()
        {
            if (!IsConnected())
                throw new FailedToCommunicateException("Current user fetch failed (no connection)");

            // A new User with an empty privilege list is built on each call. ModifyUser, AddUser
            // and DeleteUser accept any user and return 0 once connected, without changing what
            // this method or GetUserPrivilegeSettings returns.
            return new UserPrivilegeSettings.User("admin","admin", "Administrators", 0, 0, 0, "Dummy user", new List<UserPrivilegeSettings.PrivilegeInfo>());
        }

        public override int ModifyUser(UserPrivilegeSettings.User user)
        {
            if (!IsConnected())
                return -1;

            return 0;
        }

        public override int AddUser(UserPrivilegeSettings.User user)
        {
            if (!IsConnected())
                return -1;

            return 0;
        }

        public override int DeleteUser(UserPrivilegeSettings.User user)
        {
            if (!IsConnected())
                return -1;

            return 0;
        }

        /// <summary>
        /// From here to the end, no method checks the connection. Getters return
        /// default-constructed objects and setters return 0 whether connected or not.
        /// </summary>
        public override CVBSSettings GetCVBSSettings()
        {
            return new CVBSSettings();
        }
        public override int ApplyCvbsSettings(CVBSSettings settings)
        {
            return 0;
        }

        public override PortMappingSettings GetPortMappingSettings()
        {
            return new PortMappingSettings();
        }

        public override int ApplyPortMappingSettings(PortMappingSettings settings)
        {
            return 0;
        }

        public override IpFilterSettings GetIpFilterSettings()
        {
            return new IpFilterSettings();
        }
        public override int SetIpFilterSettings(IpFilterSettings settings)
        {
            return 0;
        }

        public override DDNSSettings GetDdnsSettings()
        {
            return new DDNSSettings();
        }

        public override int SetDdnsSettings(DDNSSettings.ActiveDDNSSettings settings)
        {
            return 0;
        }

        /// <summary>
        /// The deviceId and logType arguments are ignored and nothing is exported, so this returns
        /// 0 in any state.
        /// </summary>
        public override int ExportCameraLogs(string deviceId, ExportLogType logType)
        {
            return 0;
        }
        #endregion
    }
}
