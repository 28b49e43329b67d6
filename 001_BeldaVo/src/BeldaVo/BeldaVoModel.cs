/*
 * Drives a camera through a native SDK for the IBeldaVo contract, keeping one connection handle
 * that Connect sets and Disconnect clears. Every public operation other than Connect, Disconnect
 * and IsConnected first checks the link through IsConnected, directly or through the methods it
 * calls. IsConnected asks the native layer for status and refreshes a cached flag. Reads receive
 * an unmanaged string pointer, copy it to a managed string, release it with sdks_free_result and
 * parse the JSON into a settings model. Writes serialize a model to JSON and pass the text down. A
 * missing link raises FailedToCommunicateException; native failures raise an exception or come
 * back as the raw status code, depending on the method.
 */
using BraneTia;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BeldaVo;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;

namespace BeldaVo
{
    /// <summary>
    /// Overrides the members of IBeldaVo. All operations share the handle and connected fields of
    /// one instance, so work done through Instance sees a single camera session.
    /// </summary>
    public class BeldaVoModel : IBeldaVo
    {
        /// <summary>
        /// Created when the type is initialized, so Instance normally returns this object without
        /// reaching its fallback.
        /// </summary>
        private static BeldaVoModel instance = new BeldaVoModel();
        /// <summary>
        /// The ?? branch builds a new model only if the field is null. Nothing shown assigns null,
        /// so callers share the eagerly created object.
        /// </summary>
        public static BeldaVoModel Instance => instance ?? (instance = new BeldaVoModel());

        /// <summary>
        /// NLog logger for this class. It records connection messages and most failures just before
        /// an exception is thrown.
        /// </summary>
        private Logger log = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// These values go into the "type" field of privilege_user requests. BuildUserRequest
        /// receives the add, delete and modify values, while the get-all and current-user values
        /// are spliced into hand-built JSON strings.
        /// </summary>
        public const int ADDUSERFLAG = 1;
        public const int DELETEUSERFLAG = 2;
        public const int MODIFYUSERFLAG = 3;
        public const int GETALLUSERSFLAG = 4;
        public const int GETCURRENTUSERFLAG = 7;

        /// <summary>
        /// Native connection handle returned by sdks_dev_conn and passed to every device call. 0
        /// means no connection, and IsConnected reports false for it without calling native code.
        /// </summary>
        private uint handle = 0;
        /// <summary>
        /// Cached result of the last status check. IsConnected overwrites it on each call, and
        /// Disconnect forces it to false.
        /// </summary>
        private bool connected = false;

        /******************************************************************************
         * Session / authentication operations
         ******************************************************************************/

        //Connect to camera
        //         Sdk_dev_init语义说明： 初始化sdk，程序只调用一次
        //          Sdks_dev_conn语义说明： 连接设备，注意：
        //（1）handle缓存了该次连接对应的上下文信息，后续操作都需要用到handle语义；
        //（2）有并发连接场景必须先为每次连接创建完整存储（不可重叠），可能影响到其它相关操作；或者等上次连接结果：成功、失败都退出后预留的类似全局变量handle中空闲了再开始下次连接
        public override bool Connect(string ip, ushort port, string uname, string passwd)
        {
            // sdks_dev_init runs at the start of each Connect, with an empty string argument,
            // before the connection attempt.
            DalsanixNativeMethods.sdks_dev_init(string.Empty);

            // The two trailing IntPtr.Zero arguments are passed unset. The returned value becomes
            // the handle whether or not the connection succeeded.
            uint res = DalsanixNativeMethods.sdks_dev_conn(ip, port, uname, passwd, IntPtr.Zero, IntPtr.Zero);
            handle = res;
            // Success is judged by the status query, not by the value sdks_dev_conn returned.
            // IsConnected sets connected as a side effect, and the next line reads it.
            IsConnected();
            if (connected ==false)
            {
                log.Error($"Login failed (IP:{ip}, Port:{port})");
                // On this path the handle keeps the value just returned, so later IsConnected
                // calls query status with it.
                return false;
            }

            log.Info($"Camera login success (handle {handle}).");

            // Reached only when connected is true, so a successful Connect returns true.
            return this.connected;
        }

        // Disconnect from camera
        public override bool Disconnect()
        {
            // Locks on the instance, as IsConnected and GetDeviceTime do, so a status check under
            // the lock cannot run between closing the connection and clearing the handle.
            lock (this)
            {
                // Closes the session for the current handle, then shuts down the SDK that Connect
                // initialized. Both calls run even when the handle is already 0.
                DalsanixNativeMethods.sdks_dev_conn_close(handle);
                DalsanixNativeMethods.sdks_dev_quit();

                this.connected = false;
                // With the handle at 0, every later operation fails its IsConnected check with
                // FailedToCommunicateException until Connect succeeds again.
                this.handle = 0;

                log.Info("Camera logout success.");

                // connected was just set to false, so Disconnect returns false on every call that
                // completes.
                return this.connected;
            }
        }

        /******************************************************************************
         * Device maintenance operations
         ******************************************************************************/


        //          Sdks_dev_get_con_sta语义说明： 获取连接状态
        public override bool IsConnected()
        {
            // The monitor is reentrant, so GetDeviceTime can call this method while it already
            // holds the same lock.
            lock (this)
            {
                // A zero handle returns before any native call. This is the state after
                // construction and after Disconnect.
                if (handle == 0)
                {
                    this.connected = false;
                    return connected;
                }

                // A native status of 0 means connected; any other value marks the session as down.
                // Each operation calls this first, so every device call is preceded by a status
                // round-trip.
                connected = (DalsanixNativeMethods.sdks_dev_get_con_sta(handle) == 0) && (handle != 0);
                return connected;
            }
        }

        // Reboot camera
        //      Sdk_dev_reboot语义说明：设备重启
        public override int Reboot(int channel)
        {
            if (!this.IsConnected())
            {
                string error = "Failed to reboot camera (no connection)";
                log.Error(error);
                // Logs before throwing, so the failure appears in the log as well as in the
                // exception.
                throw new FailedToCommunicateException(error);
            }

            // The native result is returned as is; a nonzero code is not turned into an exception
            // here.
            return DalsanixNativeMethods.sdks_dev_reboot(handle, (int)channel);
        }


        //          Sdk_dev_reset语义说明：设备恢复出厂设置
        public override int ResetToFactory(int channel, int type)
        {
            if (!this.IsConnected())
            {
                // This no-connection path throws without logging first, unlike most methods in the
                // class.
                throw new FailedToCommunicateException("Failed to reset settings (no connection)");
            }
            // type and channel are passed straight through. Their allowed values are defined by
            // the SDK and are not checked here.
            var res = DalsanixNativeMethods.sdks_dev_reset(handle, channel, type);
            if (res != 0)
            {
                string error = "Failed to reset settings (camera did not respond)";
                log.Error(error);
                throw new DalsanixException(error);
            }
            // Any nonzero code has already thrown, so the value returned is always 0.
            return res;
        }

        //          Sdks_update_ipc语义说明：升级该设备固件（path包含固件文件路径）
        public override int UpdateFirmware(string path)
        {
            if (!IsConnected())
            {
                throw new FailedToCommunicateException("Firmware update failed - no connection established.");
            }

            // path is handed to the native call unchanged; the file is not checked on the managed
            // side.
            var res = DalsanixNativeMethods.sdks_update_ipc(this.handle, path);
            if (res != 0)
            {
                throw new DalsanixException("Firmware update failed.");
            }

            // Only 0 reaches this return; any nonzero code throws DalsanixException.
            return res;

        }

        /******************************************************************************
        * Camera settings read / apply operations
        ******************************************************************************/

        // Get aggregated camera settings for one channel.
        //          Sdk_dev_json_get_general_info语义说明： 获取设备通用信息
        //          Sdk_get_video_param语义说明： 获取视频参数
        //          Sdk_dev_get_video_cap语义说明： 获取视频能力
        public override CameraSettings GetCameraSettings(int channel)
        {

            // Combines three separate reads. Each one checks the connection and throws on its own,
            // so a failure in any of them aborts the whole result. The general part does not take
            // the channel.
            return new CameraSettings
            {
                GeneralSettings = this.GetGeneralSettings(),
                StreamSettings = this.GetStreamSettings(channel),
                VideoCapabilities = this.GetVideoCapabilities(channel)
            };
        }

        // Get general device info (name, id, fw, uptime).
        public override GeneralSettings GetGeneralSettings()
        {
            if (!this.IsConnected())
            {
                throw new FailedToCommunicateException("General settings fetch failed (no connection)");
            }

            /*
             * Json:
                {
                    "serial_number" : "",
                    "software_version" : "",
                    "device_id" : "",
                    "device_name" : "SDK_DEVELOP_IPC",
                    "language" : 1,
                    "upgrade_status" : 0,
                    "device_type" : 0,
                    "model" : "",
                    "model_dest" : 0,
                    "hardware_id" : 0,
                    "up_time" : 0,
                    "small_device_type" : 0,
                    "device_from" : 0,
                    "algorithm_type" : 0,
                    "cpu_occupancy" : "2.63",
                    "memory_occupancy" : "4.98"
                }
            */
            IntPtr responseObject = IntPtr.Zero;
            // res is not consulted. A missing or blank response is caught by RequireJson instead,
            // because Marshal.PtrToStringAnsi returns null for a zero pointer.
            int res = DalsanixNativeMethods.sdks_dev_json_get_general_info(this.handle, ref responseObject);

            // The pointer is copied into a managed string before sdks_free_result runs. This lets
            // the buffer be released while the parsed model stays valid; freeing first would leave
            // the conversion reading released memory.
            var o = GeneralSettings.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "General settings"));

            // Releases the SDK-allocated response buffer. Each read method pairs its native get
            // call with this release.
            DalsanixNativeMethods.sdks_free_result(responseObject);

            return o;
        }

        // Get stream settings for main and sub stream.
        public override StreamSettings GetStreamSettings(int channel)
        {
            if (!this.IsConnected())
            {
                throw new FailedToCommunicateException("Failed to retreive stream settings. Check device connection.");
            }

            // Poupulate model from SDK

            /*
             * Json:
                {
                    "count" : 1,
                    "data" : [
                        {
                            "bit_rate" : 256,
                            "audio_sample_rate" : 5,
                            "video_type" : 1,
                            "audio_type" : 2,
                            "frame_interval" : 2,
                            "video_frame_rate" : 10,
                            "video_resolution" : "1280x960"
                        },
                        {
                            "bit_rate" : 128,
                            "audio_sample_rate" : 5,
                            "video_type" : 1,
                            "audio_type" : 2,
                            "frame_interval" : 2,
                            "video_frame_rate" : 10,
                            "video_resolution" : "720x480"
                        }
                    ]
                }
            */
            IntPtr responseObject = IntPtr.Zero;
            // Unlike the general-info read, a nonzero return code here throws
            // StreamSettingsFetchException before any parsing.
            if (DalsanixNativeMethods.sdks_get_video_param(this.handle, channel, ref responseObject) != 0)
            {
                throw new StreamSettingsFetchException("Failed to fetch stream settings."); ;
            }

            // Parsing yields the whole stream list under Data, one entry per stream, as the sample
            // above shows.
            var o = StreamSettings.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "Stream settings"));

            DalsanixNativeMethods.sdks_free_result(responseObject);

            return o;
        }

        // Get a single stream-settings item (0 = main, 1 = sub).
        public override StreamSettings.StreamSettingsItem GetStreamSettingsItem(int channel, int itemId)
        {
            if (!this.IsConnected())
            {
                throw new FailedToCommunicateException("Failed to retreive stream settings. Check device connection.");
            }

            /*
             * Json:
                {
                    "count" : 1,
                    "data" : [
                        {
                            "bit_rate" : 256,
                            "audio_sample_rate" : 5,
                            "video_type" : 1,
                            "audio_type" : 2,
                            "frame_interval" : 2,
                            "video_frame_rate" : 10,
                            "video_resolution" : "1280x960"
                        },
                        {
                            "bit_rate" : 128,
                            "audio_sample_rate" : 5,
                            "video_type" : 1,
                            "audio_type" : 2,
                            "frame_interval" : 2,
                            "video_frame_rate" : 10,
                            "video_resolution" : "720x480"
                        }
                    ]
                }
            */
            IntPtr responseObject = IntPtr.Zero;
            // Fetches the whole stream list and picks one entry, so this costs the same native
            // call as GetStreamSettings.
            if (DalsanixNativeMethods.sdks_get_video_param(this.handle, channel, ref responseObject) != 0)
            {
                throw new StreamSettingsFetchException("Failed to fetch stream settings."); ;
            }

            var o = StreamSettings.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "Stream settings item"));

            // The buffer is freed before the index check, so an out-of-range itemId does not leave
            // it allocated.
            DalsanixNativeMethods.sdks_free_result(responseObject);

            // Valid indexes run from 0 to Data.Length - 1. With the two-entry sample above, itemId
            // 0 or 1 succeeds, while 2 or -1 throws ArgumentOutOfRangeException.
            if (itemId < 0 || itemId >= o.Data.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(itemId), "Stream settings item index is out of range.");
            }

            return o.Data[itemId];
        }

        // Get supported video capabilities (resolutions, frame rates, GOP range).
        public override VideoCapabilities GetVideoCapabilities(int channel)
        {
            if (!this.IsConnected())
            {
                throw new FailedToCommunicateException("Video capabilities fetch failed (no connection)");
            }

            /*
             * Json:
                {
                    "video_channel_num" : 1,
                    "cap_image_quality" : [3, 5],
                    "video_group_ability" : [
                        {
                            "video_cap" : [
                                {
                                    "frame_interval_min" : 2,
                                    "frame_interval_max" : 30,
                                    "width" : 1920,
                                    "height" : 1080,
                                    "frame_rate" : [3, 5, 6, 10]
                                },
                                {
                                    "frame_interval_min" : 2,
                                    "frame_interval_max" : 30,
                                    "width" : 1280,
                                    "height" : 960,
                                    "frame_rate" : [3, 5, 6, 10]
                                },
                                {
                                    "frame_interval_min" : 2,
                                    "frame_interval_max" : 30,
                                    "width" : 1280,
                                    "height" : 720,
                                    "frame_rate" : [3, 5, 6, 10]
                                },
                                {
                                    "frame_interval_min" : 2,
                                    "frame_interval_max" : 30,
                                    "width" : 720,
                                    "height" : 576,
                                    "frame_rate" : [3, 5, 6, 10]
                                },
                                {
                                    "frame_interval_min" : 2,
                                    "frame_interval_max" : 30,
                                    "width" : 720,
                                    "height" : 480,
                                    "frame_rate" : [3, 5, 6, 10]
                                },
                                {
                                    "frame_interval_min" : 2,
                                    "frame_interval_max" : 30,
                                    "width" : 640,
                                    "height" : 360,
                                    "frame_rate" : [3, 5, 6, 10]
                                },
                                {
                                    "frame_interval_min" : 2,
                                    "frame_interval_max" : 30,
                                    "width" : 480,
                                    "height" : 270,
                                    "frame_rate" : [3, 5, 6, 10]
                                }
                            ]
                        }
                    ]
                }
            */
            IntPtr responseObject = IntPtr.Zero;
            // res is not inspected; an empty response is rejected by RequireJson on the next line.
            var res = DalsanixNativeMethods.sdks_dev_get_video_cap(this.handle, channel, ref responseObject);
            var x = VideoCapabilities.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "Video capabilities"));
            DalsanixNativeMethods.sdks_free_result(responseObject);

            return x;
        }


        // Get sensor settings (IR mode, brightness, sharpness, exposure).
        public override SensorSettings GetSensorSettings(int channel)
        {
            if (!IsConnected())
            {
                string error = "Sensor Settings fetch failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }


            IntPtr responseObject = IntPtr.Zero;
            // The return code is ignored here. Failure shows as the pointer staying zero, which
            // throws DalsanixException before any string conversion.
            DalsanixNativeMethods.sdks_get_sensor_param(handle, channel, ref responseObject);
            if (responseObject == IntPtr.Zero)
            {
                throw new DalsanixException("Sensor Settings fetch failed (camera error)");
            }

            var o = SensorSettings.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "Sensor settings"));

            DalsanixNativeMethods.sdks_free_result(responseObject);

            return o;
        }

        // Get device port configuration.
        public override PortSettings GetPortSettings()
        {
            if (!IsConnected())
            {
                string error = "Port settings fetch failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            IntPtr responseObject = IntPtr.Zero;
            // The return code is ignored. A zero pointer becomes a null string, which RequireJson
            // turns into DalsanixException.
            DalsanixNativeMethods.sdks_dev_json_get_dev_port(handle, ref responseObject);
            var o = PortSettings.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "Port settings"));

            DalsanixNativeMethods.sdks_free_result(responseObject);

            return o;
        }


        // Get network settings (DHCP, IP, gateway).
        public override NetworkSettings GetNetworkSettings(int channel)
        {
            if (!IsConnected())
            {
                string error = "Network settings fetch failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            IntPtr responseObject = IntPtr.Zero;
            // Same pattern as the port read: the status code is dropped and only the response text
            // is validated.
            DalsanixNativeMethods.sdks_dev_get_net_param(handle, channel, ref responseObject);
            var o = NetworkSettings.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "Network settings"));

            DalsanixNativeMethods.sdks_free_result(responseObject);

            return o;
        }

        // Get timezone capability list.
        public override TimeZoneCapabilities GetTimeZoneCapabilities(int channel)
        {
            if (!IsConnected())
            {
                string error = "Timezone capabilities fetch failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            IntPtr responseObject = IntPtr.Zero;
            // GetTimeZoneCapabilitiesItem passes the same fixed third argument 1, so both methods
            // read the same capability list.
            DalsanixNativeMethods.sdks_dev_get_time_zone_cap(handle, channel, 1, ref responseObject);
            var o = TimeZoneCapabilities.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "Time zone capabilities"));

            DalsanixNativeMethods.sdks_free_result(responseObject);

            return o;
        }

        // Get one timezone capability entry by index.
        public override TimeZoneCapabilities.TimeZoneCapabilitiesItem GetTimeZoneCapabilitiesItem(int channel, int itemId)
        {
            if (!IsConnected())
            {
                throw new FailedToCommunicateException("Timezone capabilities fetch failed (no connection)");
            }

            IntPtr responseObject = IntPtr.Zero;
            // Reads the full capability list on every call, then selects one entry by index.
            DalsanixNativeMethods.sdks_dev_get_time_zone_cap(handle, channel, 1, ref responseObject);
            var o = TimeZoneCapabilities.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "Time zone capabilities"));

            DalsanixNativeMethods.sdks_free_result(responseObject);

            // Same bounds rule as the stream item lookup: itemId must lie in 0 to
            // TimeZoneAbility.Length - 1. For a three-entry list, 3 throws.
            if (itemId < 0 || itemId >= o.TimeZoneAbility.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(itemId), "Time zone capability index is out of range.");
            }

            return o.TimeZoneAbility[itemId];
        }

        // Get current timezone settings.
        public override TimeZoneSettings GetTimeZoneSettings()
        {
            if (!IsConnected())
            {
                string error = "Timezone settings fetch failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            IntPtr responseObject = IntPtr.Zero;
            // Takes no channel; the handle alone selects the device.
            DalsanixNativeMethods.sdks_get_dev_time_zone(handle, ref responseObject);
            var o = TimeZoneSettings.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "Time zone settings"));

            DalsanixNativeMethods.sdks_free_result(responseObject);

            return o;
        }

        // Apply timezone settings.
        public override int ApplyTimeZoneSettings(TimeZoneSettings settings)
        {
            if (!IsConnected())
            {
                string error = "Apply time zone settings call failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            // The model serializes itself, and the resulting text is sent as is.
            string request = settings.Serialize();
            // The native status is returned unchanged, so callers must check for a nonzero result
            // themselves.
            return DalsanixNativeMethods.sdks_set_dev_time_zone(handle, request);
        }

        // Apply device port settings.
        public override int ApplyPortSettings(PortSettings settings)
        {
            if (!IsConnected())
            {
                string error = "Apply device port settings call failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            string request = settings.Serialize();
            // The raw status code is the result; a device-side failure raises no exception here.
            int res = DalsanixNativeMethods.sdks_dev_json_set_dev_port(handle, request);

            return res;
        }

        // Apply network settings.
        public override int ApplyNetworkSettings(NetworkSettings settings)
        {
            if (!IsConnected())
            {
                string error = "Apply device network settings call failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            string request = settings.Serialize();
            // Same contract as the port setter: the caller receives the native code and decides
            // what nonzero means.
            int res = DalsanixNativeMethods.sdks_dev_set_net_param(handle, request);

            return res;
        }


        // Set device name.
        public override int SetDeviceName(GeneralSettings settings)
        {
            if (!IsConnected())
            {
                string error = "Set device name call failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            // Only the device name is sent, as a JSON object with a single Name member. A null
            // name becomes an empty string, so the device receives {"Name":""} rather than null.
            string request = JsonConvert.SerializeObject(new { Name = settings.DeviceName ?? string.Empty });
            int res = DalsanixNativeMethods.sdks_dev_json_set_dev_name(handle, request);

            return res;
        }


        // Apply camera settings (name, stream settings).
        public override int ApplyCameraSettings(CameraSettings settings)
        {
            if (!IsConnected())
            {
                string error = "Apply camera settings call failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            // The return code of the name update is discarded, so the caller sees only the stream
            // result.
            SetDeviceName(settings.GeneralSettings);
            // Stream settings are applied one item at a time through ApplyStreamSettings.
            return ApplyStreamSettings(settings.StreamSettings);
        }

        // Apply stream settings.
        public override int ApplyStreamSettings(StreamSettings settings)
        {
            if (!IsConnected())
            {
                string error = "Apply stream settings call failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            // Starts at 0, so an empty Data array reports success without any native call.
            int result = 0;
            // Items are applied in array order, and each ApplyStreamSettingsItem call repeats the
            // connection check.
            for (int i = 0; i < settings.Data.Length; i++)
            {
                result = ApplyStreamSettingsItem(settings.Data[i]);
                // Stops at the first nonzero code, so later items are not sent. For three items
                // where the second returns 5, the method returns -1 and the third is never
                // applied.
                if (result != 0)
                {
                    return -1;
                }
            }

            // Reached only when every item returned 0, so this is 0.
            return result;
        }

        // Apply a single stream-settings item.
        public override int ApplyStreamSettingsItem(StreamSettings.StreamSettingsItem settings)
        {
            if (!IsConnected())
            {
                string error = "Apply stream settings item call failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            // CameraSettings.ToJson is a shared serializer here, also used for the OSD, CVBS, IP
            // filter, export-log and DDNS payloads.
            string request = CameraSettings.ToJson(settings);

            // Returns the native status code, which ApplyStreamSettings uses to decide whether to
            // continue with the next item.
            return DalsanixNativeMethods.sdks_set_video_param(handle, request);
        }

        // Apply sensor settings.
        public override int ApplySensorSettings(SensorSettings settings)
        {
            if (!IsConnected())
            {
                string error = "Apply sensor settings call failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            // Uses the model's raw JSON form rather than Serialize or the shared ToJson helper.
            string request = settings.ToJsonRaw();

            // Applying and saving are separate native steps. A failed apply throws before the save
            // is attempted.
            if (DalsanixNativeMethods.sdks_set_sensor_param(handle, request) != 0)
            {
                string error = "Apply sensor settings call failed (camera error)";
                log.Error(error);
                throw new DalsanixException(error);
            }

            // The save call takes the argument 1 as shown. A nonzero result throws even though the
            // apply step already succeeded.
            int res = DalsanixNativeMethods.sdks_save_sensor_param(handle, 1);

            if (res != 0)
            {
                string error = "Save sensor settings call failed (camera error)";
                log.Error(error);
                throw new DalsanixException(error);
            }

            log.Info("Permanently saved sensor settings onto camera.");
            return res;
        }

        // Change camera login password.
        public override int ChangePassword(string oldPasswd, string newPasswd)
        {
            string error = string.Empty;

            if (!IsConnected())
            {
                error = "Failed to change password. Check camera connection and power.";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            // An anonymous object gives {"oldPassword":...,"newPassword":...}, with null inputs
            // sent as empty strings instead of JSON nulls.
            string json = JsonConvert.SerializeObject(new { oldPassword = oldPasswd ?? string.Empty, newPassword = newPasswd ?? string.Empty });
            int res = DalsanixNativeMethods.sdks_modify_password_param(this.handle, json);
            // Any nonzero code is reported as ChangePasswordException, whose message directs the
            // caller to the current password.
            if (res != 0)
            {
                error = "Failed to change password. Check current password.";
                log.Error(error);
                throw new ChangePasswordException(error);
            }
            return res;
        }

        // Issue manual lens self-clean trigger command.
        public override int IssueManualTrigger(int channel)
        {
            if (!IsConnected())
            {
                string error = "Self-clean trigger command failed due to no connection.";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            // The channel is passed with two fixed arguments of 1. Any nonzero code raises
            // SelfCleanCommandException, so a returned value is 0.
            int res = DalsanixNativeMethods.sdks_dev_manual_alarmout(handle, channel, 1, 1);
            if (res != 0)
            {
                string error = "Self-clean trigger command failed.";
                log.Error(error);
                throw new SelfCleanCommandException(error);
            }

            return res;
        }

        /// <summary>
        /// Gets the device's current time settings from the camera.
        /// </summary>
        public override DeviceTimeSettings GetDeviceTime()
        {
            // Holds the instance lock for the whole read, so Disconnect cannot clear the handle
            // between the connection check and the native call.
            lock (this) 
            {
                if (!this.IsConnected())
                {
                    throw new FailedToCommunicateException("Device time fetch failed (no connection)");
                }

                IntPtr responseObject = IntPtr.Zero;
               
                if (this.handle == 0)
                {
                    throw new FailedToCommunicateException("Device time fetch failed (invalid handle)");
                }
                

                // Any exception from the native call is rethrown as a DalsanixException carrying
                // only the message text.
                try
                {
                    DalsanixNativeMethods.sdks_dev_json_get_dev_time(this.handle, ref responseObject);
                }
                catch (AccessViolationException e)
                {
                    throw new DalsanixException(e.Message);
                }
                catch (Exception e)
                {
                    throw new DalsanixException(e.Message);
                }


                // A zero pointer after a call that did not throw means the camera returned no
                // data.
                if (responseObject == IntPtr.Zero)
                {
                    throw new DalsanixException("Device time fetch failed (camera error)");
                }

                // The response is copied to a managed string and freed straight after, before
                // parsing, so a failure in FromJson does not keep the native buffer alive.
                var dt = RequireJson(Marshal.PtrToStringAnsi(responseObject), "Device time");
                DalsanixNativeMethods.sdks_free_result(responseObject);

                var o = DeviceTimeSettings.FromJson(dt);

                return o;
            }
        }

        /// <summary>
        /// Sets the device's current time settings on the camera.
        /// </summary>
        public override int SetDeviceTime(DeviceTimeSettings settings)
        {
            if (!IsConnected())
            {
                string error = "Device time push failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            var data = settings.Serialize();
            var result = DalsanixNativeMethods.sdks_dev_json_set_dev_time(this.handle, data);
            // Unlike ApplyNtpServerSettings, a nonzero status here throws DalsanixException, so a
            // returned value is 0.
            if (result != 0)
            {
                string error = "Device time push failed (camera error)";
                log.Error(error);
                throw new DalsanixException(error);
            }
            return result;
        }

        /// <summary>
        /// Gets the device's NTP server time settings from the camera.
        /// </summary>
        public override NtpServerSettings GetNtpServerSettings()
        {
            if (!IsConnected())
            {
                string error = "NTP server settings fetch failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            IntPtr responseObject = IntPtr.Zero;
            // The return code is ignored; only the emptiness of the response is checked.
            DalsanixNativeMethods.sdks_dev_json_get_dev_ntp(handle, ref responseObject);

            var o = NtpServerSettings.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "NTP server settings"));

            DalsanixNativeMethods.sdks_free_result(responseObject);

            return o;
        }

        /// <summary>
        /// Sets the NTP server time settings on the camera.
        /// </summary>
        public override int ApplyNtpServerSettings(NtpServerSettings settings)
        {
            if (!IsConnected())
            {
                string error = "NTP server settings push failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            var data = settings.Serialize();
            // The raw native status is passed back without interpretation.
            var result = DalsanixNativeMethods.sdks_dev_json_set_dev_ntp(handle, data);
            return result;
        }

        /// <summary>
        /// Gets the On-Screen Display (OSD) settings from the camera.
        /// </summary>
        public override OSDSettings GetOSDSettings()
        {
            if (!IsConnected())
            {
                string error = "OSD settings fetch failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            IntPtr responseObject = IntPtr.Zero;
            // The same fixed argument 1 is used for reading and for applying OSD settings. res is
            // not inspected.
            var res = DalsanixNativeMethods.sdks_get_osd_param(this.handle, 1, ref responseObject);

            var o = OSDSettings.FromJson(RequireJson(Marshal.PtrToStringAnsi(responseObject), "OSD settings"));

            DalsanixNativeMethods.sdks_free_result(responseObject);

            return o;
        }

        /// <summary>
        /// Sets the On-Screen Display (OSD) settings on the camera.
        /// </summary>
        public override int ApplyOSDSettings(OSDSettings settings)
        {
            if (!IsConnected())
            {
                string error = "OSD settings push failed (no connection)";
                log.Error(error);
                throw new FailedToCommunicateException(error);
            }

            // Serialized with the shared CameraSettings.ToJson rather than a Serialize method on
            // the model.
            var data = CameraSettings.ToJson(settings);
            var res = DalsanixNativeMethods.sdks_set_osd_param(this.handle, 1, data);
            return res;
        }

		/// <summary>
		/// Gets user privilege settings by querying privilege_user endpoint.
		/// </summary>
		public override UserPrivilegeSettings GetUserPrivilegeSettings()
		{
			if (!IsConnected())
			{
				string error = "User privilege settings fetch failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			IntPtr responseObject = IntPtr.Zero;
			// The hand-built JSON becomes {"type":4,"camera_id":0,"ptz_id":0,"user_list":[]}. This
			// is the same shape BuildUserRequest produces, but with an empty user list.
			string json = "{\"type\":" + GETALLUSERSFLAG.ToString() + ",\"camera_id\":0,\"ptz_id\":0,\"user_list\":[]}";

			// The return code is not checked; only the response text is validated.
			DalsanixNativeMethods.sdks_operator_privilege_user(handle, 1, json, ref responseObject);
			string data = RequireJson(Marshal.PtrToStringAnsi(responseObject), "User privilege settings");
			DalsanixNativeMethods.sdks_free_result(responseObject);

			// Parsing after the release is sound because data is a managed copy of the response.
			return UserPrivilegeSettings.FromJson(data);
		}

		/// <summary>
		/// Gets the currently authenticated user from privilege_user endpoint.
		/// </summary>
		public override UserPrivilegeSettings.User GetCurrentUser()
		{
			if (!IsConnected())
			{
				string error = "Current user fetch failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			IntPtr responseObject = IntPtr.Zero;
			// Same request shape, with type 7 from GETCURRENTUSERFLAG.
			string json = "{\"type\":" + GETCURRENTUSERFLAG.ToString() + ",\"camera_id\":0,\"ptz_id\":0,\"user_list\":[]}";

			DalsanixNativeMethods.sdks_operator_privilege_user(handle, 1, json, ref responseObject);
			string data = RequireJson(Marshal.PtrToStringAnsi(responseObject), "Current user");
			DalsanixNativeMethods.sdks_free_result(responseObject);

			// Parses the response as a user list and returns its first entry; an empty list makes
			// the [0] index throw.
			return UserPrivilegeSettings.UserListData.FromJson(data).UserList[0];
		}

		/// <summary>
		/// Modifies an existing user.
		/// </summary>
		public override int ModifyUser(UserPrivilegeSettings.User user)
		{
			if (!IsConnected())
			{
				string error = "Modify user failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			IntPtr responseObject = IntPtr.Zero;
			// Wraps the single user in a request whose type is MODIFYUSERFLAG (3).
			var requestPayload = BuildUserRequest(user, MODIFYUSERFLAG);
			string json = Newtonsoft.Json.JsonConvert.SerializeObject(requestPayload);

			int res = DalsanixNativeMethods.sdks_operator_privilege_user(handle, 1, json, ref responseObject);
			// The response buffer is released without being read; success is judged only by res.
			DalsanixNativeMethods.sdks_free_result(responseObject);

			// Any nonzero code becomes DalsanixException, so callers receive 0 on success.
			if (res != 0)
			{
				throw new DalsanixException("Modify user request failed (camera error)");
			}

			return res;
		}

		/// <summary>
		/// Adds a new user.
		/// </summary>
		public override int AddUser(UserPrivilegeSettings.User user)
		{
			if (!IsConnected())
			{
				string error = "Add user failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			IntPtr responseObject = IntPtr.Zero;
			// Same flow as ModifyUser with ADDUSERFLAG (1); only the type value tells the device
			// which action to take.
			var requestPayload = BuildUserRequest(user, ADDUSERFLAG);
			string json = Newtonsoft.Json.JsonConvert.SerializeObject(requestPayload);

			int res = DalsanixNativeMethods.sdks_operator_privilege_user(handle, 1, json, ref responseObject);
			DalsanixNativeMethods.sdks_free_result(responseObject);

			if (res != 0)
			{
				throw new DalsanixException("Add user request failed (camera error)");
			}

			return res;
		}

		/// <summary>
		/// Deletes an existing user.
		/// </summary>
		public override int DeleteUser(UserPrivilegeSettings.User user)
		{
			if (!IsConnected())
			{
				string error = "Delete user failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			// BuildUserRequest copies the full user record, so the delete request carries the same
			// fields as add and modify, with type 2.
			var requestPayload = BuildUserRequest(user, DELETEUSERFLAG);
			string json = Newtonsoft.Json.JsonConvert.SerializeObject(requestPayload);

			IntPtr responseObject = IntPtr.Zero;

			int res = DalsanixNativeMethods.sdks_operator_privilege_user(handle, 1, json, ref responseObject);
			DalsanixNativeMethods.sdks_free_result(responseObject);

			if (res != 0)
			{
				throw new DalsanixException("Delete user request failed (camera error)");
			}

			return res;
		}

		/// <summary>
		/// Gets the CVBS video settings from the camera.
		/// </summary>
		public override CVBSSettings GetCVBSSettings()
		{
			if (!IsConnected())
			{
				string error = "CVBS settings fetch failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			IntPtr responseObject = IntPtr.Zero;
			// The return code is ignored; RequireJson rejects an empty or missing response.
			DalsanixNativeMethods.sdks_dev_get_video_system(this.handle, ref responseObject);

			string json = RequireJson(Marshal.PtrToStringAnsi(responseObject), "CVBS settings");
			// Freed after the copy and before parsing, as in the other reads.
			DalsanixNativeMethods.sdks_free_result(responseObject);

			var o = CVBSSettings.FromJson(json);

			return o;
		}

		/// <summary>
		/// Sets the CVBS Video settings on the camera.
		/// </summary>
		public override int ApplyCvbsSettings(CVBSSettings settings)
		{
			if (!IsConnected())
			{
				string error = "CVBS Video settings push failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			var data = CameraSettings.ToJson(settings);
			// The native code is returned unchanged to the caller.
			var res = DalsanixNativeMethods.sdks_dev_set_video_system(this.handle, data);

			return res;
		}

		/// <summary>
		/// Gets the device's port mapping settings from the camera.
		/// </summary>
		public override PortMappingSettings GetPortMappingSettings()
		{
			if (!IsConnected())
			{
				string error = "Port Mapping settings fetch failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			IntPtr responseObject = IntPtr.Zero;
			DalsanixNativeMethods.sdks_dev_get_port_mapping(this.handle, ref responseObject);

			string json = RequireJson(Marshal.PtrToStringAnsi(responseObject), "Port mapping settings");
			DalsanixNativeMethods.sdks_free_result(responseObject);

			var o = PortMappingSettings.FromJson(json);

			return o;
		}

		/// <summary>
		/// Sets the port mapping settings on the camera.
		/// </summary>
		public override int ApplyPortMappingSettings(PortMappingSettings settings)
		{
			if (!IsConnected())
			{
				string error = "Port Mapping settings push failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			// Uses the model's own Serialize, unlike the CVBS and IP-filter setters, which use the
			// shared ToJson.
			var data = settings.Serialize();
			var res = DalsanixNativeMethods.sdks_dev_set_port_mapping(this.handle, data);
			return res;
		}

		/// <summary>
		/// Gets the IP Filter settings from the camera.
		/// </summary>
		public override IpFilterSettings GetIpFilterSettings()
		{
			if (!IsConnected())
			{
				string error = "IP Filter settings fetch failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			IntPtr responseObject = IntPtr.Zero;
			DalsanixNativeMethods.sdks_get_ip_filter_param(this.handle, ref responseObject);

			string json = RequireJson(Marshal.PtrToStringAnsi(responseObject), "IP filter settings");
			DalsanixNativeMethods.sdks_free_result(responseObject);

			var o = IpFilterSettings.FromJson(json);

			return o;
		}

		/// <summary>
		/// Sets IP Filter settings on the camera.
		/// </summary>
		public override int SetIpFilterSettings(IpFilterSettings settings)
		{
			if (!IsConnected())
			{
				string error = "IP Filter settings push failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			var data = CameraSettings.ToJson(settings);
			var res = DalsanixNativeMethods.sdks_set_ip_filter_param(this.handle, data);
			return res;
		}

		/// <summary>
		/// Gets the DDNS settings from the camera.
		/// </summary>
		public override DDNSSettings GetDdnsSettings()
		{
			if (!IsConnected())
			{
				string error = "DDNS settings fetch failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			IntPtr responseObject1 = IntPtr.Zero;
			// First of two reads, both with the fixed argument 1: the active DDNS configuration
			// here, then the provider data.
			DalsanixNativeMethods.sdks_dev_get_ddns(this.handle, 1, ref responseObject1);

			string rawJsonActiveDdns = RequireJson(Marshal.PtrToStringAnsi(responseObject1), "Active DDNS settings");
			// Each buffer is copied and released before the next native call, so only one response
			// is held at a time.
			DalsanixNativeMethods.sdks_free_result(responseObject1);

			var activeDdnsSettings = DDNSSettings.ActiveDDNSSettings.FromJson(rawJsonActiveDdns);

			IntPtr responseObject2 = IntPtr.Zero;
			DalsanixNativeMethods.sdks_dev_get_ddns_provider(this.handle, 1, ref responseObject2);

			string rawJsonDdnsProvider = RequireJson(Marshal.PtrToStringAnsi(responseObject2), "DDNS provider settings");
			DalsanixNativeMethods.sdks_free_result(responseObject2);

			var ddnsProvider = DDNSSettings.DDNSProvider.FromJson(rawJsonDdnsProvider);

			// Returns both halves together; a failure in either read throws before this object is
			// built.
			return new DDNSSettings
			{
				ActiveDdns = activeDdnsSettings,
				DdnsProvider = ddnsProvider
			};

		}

		/// <summary>
		/// Sets the DDNS settings on the camera.
		/// </summary>
		public override int SetDdnsSettings(DDNSSettings.ActiveDDNSSettings settings)
		{
			if (!IsConnected())
			{
				string error = "DDNS settings push failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			// Serialize the updated object back to JSON
			var doc = JObject.FromObject(settings);

			// Prune selectively.
			string[] attrToRemove = new[]
			{
				"Enable",
				"Provider",
				"Accounts",
				"DomainName",
				"Password",
				"NetCardName"
			};

			// Removes every property, at any depth, whose name exactly equals an entry in
			// attrToRemove. The comparison is case-sensitive and uses the JObject names, which
			// come from the model's JSON contract, so "Password" is dropped but "password" is
			// kept. The first ToList snapshots the tree so removals happen after the walk; the
			// second supplies a List for ForEach.
			doc
				.Descendants()
				.OfType<JProperty>()
				.ToList()
				.Where((JProperty m) =>
				{
					// Any returns true as soon as one listed name matches the property.
					return attrToRemove.Any(crit =>
					{
						return m.Name.Equals(crit);
					});
				})
				.ToList()
				.ForEach((JProperty attr) =>
				{
					// Detaches the property, with its value, from its parent object.
					attr.Remove();
				});

			// Save as string
			var json = JsonConvert.SerializeObject(doc);
			var data = CameraSettings.ToJson(settings);
			// -1 is only a starting value. Both catch blocks throw, so the method returns whatever
			// sdks_dev_set_ddns gave.
			int res = -1;

			try
			{
				// The device receives the pruned JSON text, not the full model.
				res = DalsanixNativeMethods.sdks_dev_set_ddns(this.handle, json);
			}
			catch (AccessViolationException e)
			{
				// Any exception from the native call is replaced by a DalsanixException carrying
				// the same message; the original is not attached as an inner exception.
				throw new DalsanixException(e.Message);
			}
			catch (Exception e)
			{
				throw new DalsanixException(e.Message);
			}

				return res;
		}

		/// <summary>
		/// Exports the camera logs based on the specified filter.
		/// </summary>
		public override int ExportCameraLogs(string deviceId, IBeldaVo.ExportLogType logType)
		{
			if (!IsConnected())
			{
				string error = "Export logs failed (no connection)";
				log.Error(error);
				throw new FailedToCommunicateException(error);
			}

			// Every request field is fixed except DevId and Type, which come from the arguments.
			// Type is the integer value of the ExportLogType member.
			var data = CameraSettings.ToJson(new ExportLogsSettings
			{
				DevId = deviceId,
				ChnId = -1,
				SelectMode = 2,		// Specify time period
				RecordMode = 4,		// Storage recording
				MajorType = -1,
				MinorType = -1,
				Precision = 0,
				RecordSegmentInterval = 0,
				Type = (int)logType,
				BeginTime = "2000-01-08 00:00:00:00",
				EndTime = "2000-01-09 00:00:00:00",
			});

			string responseString = "{}";

			IntPtr responseObject = IntPtr.Zero;
			// A nonzero code and a zero pointer both count as failure. The code is tested first,
			// so the pointer is checked only when the call returned 0.
			if ( DalsanixNativeMethods.sdks_get_device_log(this.handle, data, ref responseObject) != 0 || responseObject == IntPtr.Zero)
			{
				throw new DalsanixException("Export logs failed (camera error)");
			}

			responseString = Marshal.PtrToStringAnsi(responseObject);
			// The response is copied and its native buffer released.
			DalsanixNativeMethods.sdks_free_result(responseObject);

			// The method returns -1 once the export call has passed the check above, so callers
			// learn of failure through the exception rather than the return value.
			return -1;
		}


		/// <summary>
		/// Guards every read that parses device JSON. Null text (including a zero pointer converted
		/// by Marshal.PtrToStringAnsi), empty text or whitespace throws DalsanixException naming
		/// the context, e.g. "Port settings returned an empty response.". Any other text is
		/// returned unchanged, even if it is not valid JSON.
		/// </summary>
		private static string RequireJson(string json, string context)
		{
			if (string.IsNullOrWhiteSpace(json))
			{
				throw new DalsanixException($"{context} returned an empty response.");
			}

			return json;
		}

		/// <summary>
		/// Packs one user into the privilege_user request envelope, with camera and PTZ ids of 0
		/// and the given type. The callers then serialize it through the snake_case names on the
		/// nested classes.
		/// </summary>
		private static UserPrivilegeRequest BuildUserRequest(UserPrivilegeSettings.User user, int type)
		{
			return new UserPrivilegeRequest
			{
				Type = type,
				CameraId = 0,
				PtzId = 0,
				UserList = new List<UserRequest>
				{
					BuildUserRequestUser(user)
				}
			};
		}

		/// <summary>
		/// Copies the user into the request shape. Every null string becomes "" and every null list
		/// an empty one, so the JSON never carries nulls for these fields; numeric flags are copied
		/// as they are.
		/// </summary>
		private static UserRequest BuildUserRequestUser(UserPrivilegeSettings.User user)
		{
			// A null PrivilegeList becomes an empty list. Each privilege is copied with a null
			// Privilege or Description set to "" and a null DevList replaced by an empty list.
			var privilege_list = (user.PrivilegeList ?? new())
				.Select(priv => new PrivilegeRequest
				{
					Privilege = priv.Privilege ?? string.Empty,
					Description = priv.Description ?? string.Empty,
					HasDevFlag = priv.HasDevFlag,
					AllDevFlag = priv.AllDevFlag,
					DevList = priv.DevList ?? new(),
				})
				.ToList();

			if (privilege_list == null)
			{
				privilege_list = new List<PrivilegeRequest>();
			}

			List<PrivilegeRequest> privilege_list2 = privilege_list;

			return new UserRequest
			{
				UserName = user.UserName ?? string.Empty,
				Password = user.Password ?? string.Empty,
				GroupName = user.GroupName ?? string.Empty,
				LockFlag = user.LockFlag,
				LockTime = user.LockTime,
				MultiLoginFlag = user.MultiLoginFlag,
				Desc = user.Desc ?? string.Empty,
				PrivilegeList = privilege_list2
			};
		}

		/// <summary>
		/// Request envelope. The JsonProperty names match the wire keys in the hand-written JSON of
		/// GetUserPrivilegeSettings and GetCurrentUser.
		/// </summary>
		private sealed class UserPrivilegeRequest
		{
			[JsonProperty("type")]
			public int Type { get; set; }

			[JsonProperty("camera_id")]
			public int CameraId { get; set; }

			[JsonProperty("ptz_id")]
			public int PtzId { get; set; }

			/// <summary>
			/// Starts empty, so an envelope built without users still serializes as [].
			/// </summary>
			[JsonProperty("user_list")]
			public List<UserRequest> UserList { get; set; } = new();
		}

		/// <summary>
		/// One user record in the request; each string property defaults to "".
		/// </summary>
		private sealed class UserRequest
		{
			[JsonProperty("user_name")]
			public string UserName { get; set; } = string.Empty;

			[JsonProperty("password")]
			public string Password { get; set; } = string.Empty;

			[JsonProperty("group_name")]
			public string GroupName { get; set; } = string.Empty;

			[JsonProperty("lock_flag")]
			public int LockFlag { get; set; }

			[JsonProperty("lock_time")]
			public int LockTime { get; set; }

			[JsonProperty("multi_login_flag")]
			public int MultiLoginFlag { get; set; }

			[JsonProperty("desc")]
			public string Desc { get; set; } = string.Empty;

			[JsonProperty("privilege_list")]
			public List<PrivilegeRequest> PrivilegeList { get; set; } = new();
		}

		/// <summary>
		/// One privilege entry inside a user record; dev_list holds a list of integers.
		/// </summary>
		private sealed class PrivilegeRequest
		{
			[JsonProperty("privilege")]
			public string Privilege { get; set; } = string.Empty;

			[JsonProperty("description")]
			public string Description { get; set; } = string.Empty;

			[JsonProperty("has_dev_flag")]
			public int HasDevFlag { get; set; }

			[JsonProperty("all_dev_flag")]
			public int AllDevFlag { get; set; }

			[JsonProperty("dev_list")]
			public List<int> DevList { get; set; } = new();
		}
	}
}
