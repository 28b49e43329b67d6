/*
 * Declares the managed entry points into a native device library loaded from the relative path
 * lib\sdk.dll, which the runtime loads on the first call to any of them. Every import uses the
 * Cdecl convention with SetLastError, so Marshal.GetLastWin32Error afterwards returns the code the
 * native side left. sdks_dev_conn returns a uint, and every import except sdks_dev_init,
 * sdks_free_result, sdks_dev_conn and sdks_dev_quit takes a uint handle of that type first. Most
 * settings come as a getter that hands back a native pointer through a ref IntPtr and a setter
 * that sends one ANSI string.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BeldaVo
{
    /// <summary>
    /// Class representing the methods exported from BeldaVo native C/C++ DLL.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal class DalsanixNativeMethods
    {
        #region Public statics members
        /// <summary>
        /// the native dllPath
        /// </summary>
        private const string dllPath = @".\lib\sdk.dll";

        #region device
        /// <summary>
        /// The string is marshaled as a null-terminated ANSI copy that exists only for the duration
        /// of the call, and a null string reaches native code as a null pointer. The int return
        /// comes back unchanged.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_init", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_init([MarshalAs(UnmanagedType.LPStr)] string p_obj);

        /// <summary>
        /// Takes the pointer by value, not by ref, so the caller's variable still holds the same
        /// address after the call and is not cleared here.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_free_result", CharSet = CharSet.Ansi)]
        public static extern int sdks_free_result(IntPtr p_result);

        /// <summary>
        /// port is marshaled as a 16-bit unsigned value, so only 0 to 65535 can be expressed; 554,
        /// for example, passes unchanged. sdksDisconnCb is a raw function pointer. If it comes from
        /// Marshal.GetFunctionPointerForDelegate, the delegate must stay referenced for as long as
        /// native code may call it, because the pointer alone does not keep it from being
        /// collected. p_obj is marshaled as an opaque pointer.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_conn", CharSet = CharSet.Ansi)]
        public static extern uint sdks_dev_conn(
		[MarshalAs(UnmanagedType.LPStr)] string p_ip,
		[MarshalAs(UnmanagedType.U2)] ushort port,
		[MarshalAs(UnmanagedType.LPStr)] string p_user,
		[MarshalAs(UnmanagedType.LPStr)] string p_passwd,
		IntPtr sdksDisconnCb,
		IntPtr p_obj);

        /// <summary>
        /// Returns its answer as the int return value, unlike the other queries here, which write a
        /// pointer into a ref IntPtr.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_get_con_sta", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_get_con_sta(
		[MarshalAs(UnmanagedType.U4)] uint handle);

        /// <summary>
        /// Declared with CharSet.Unicode unlike the rest, which has no effect because it has no
        /// string parameter. It returns void, so no status comes back through a return value.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_conn_close", CharSet = CharSet.Unicode)]
        public static extern void sdks_dev_conn_close([MarshalAs(UnmanagedType.U4)] uint handle);

        /// <summary>
        /// Takes neither a handle nor arguments and returns nothing, so its outcome is visible only
        /// through the last-error value.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_quit", CharSet = CharSet.Ansi)]
        public static extern void sdks_dev_quit();

        /// <summary>
        /// chn is a signed int marshaled as U4, so its 32 bits pass unchanged. If the native side
        /// reads it as unsigned, a value of -1 arrives as 4294967295.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_reboot", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_reboot(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.U4)] int chn);

        /// <summary>
        /// The channel and type are both signed ints sent as 32-bit U4 values, with the same
        /// bit-for-bit rule as sdks_dev_reboot.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_reset", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_reset(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.U4)] int chn,
		[MarshalAs(UnmanagedType.U4)] int type);

        /// <summary>
        /// Sends the handle and a single ANSI parameter string and returns an int status, with no
        /// result pointer.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_update_ipc", CharSet = CharSet.Ansi)]
        public static extern int sdks_update_ipc(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.LPStr)] string p_param);    
        #endregion

        #region dev_info
        /// <summary>
        /// The ref IntPtr is marshaled in both directions. The variable's value goes in, and
        /// whatever address native code writes comes back. Starting from IntPtr.Zero lets a caller
        /// tell whether anything was written.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_json_get_general_info", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_json_get_general_info(
		[MarshalAs(UnmanagedType.U4)] uint handle,
            ref IntPtr p_result); // 'g
       
        /// <summary>
        /// Setter form: the handle plus one ANSI string, copied for the call only.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_json_set_dev_name", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_json_set_dev_name(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.LPStr)] string p_param); 
        #endregion

        #region video
        /// <summary>
        /// Same result-pointer pattern as sdks_dev_json_get_general_info, with a channel argument
        /// placed between the handle and the result.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_get_video_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_get_video_param(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.U4)] int chn,
            ref IntPtr p_result); // 'g'

        /// <summary>
        /// Unlike its getter, this setter takes no channel argument, only the handle and the
        /// string.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_set_video_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_set_video_param(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.LPStr)] string p_video_param); // 's'    
         
        #endregion

        #region user

        /// <summary>
        /// Sends the handle and one ANSI string and returns an int status.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_modify_password_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_modify_password_param(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.LPStr)] string p_system_user_param);
        #endregion

        #region sensor
        /// <summary>
        /// Takes a channel, and the result address is written back through the ref IntPtr.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_get_video_cap", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_get_video_cap(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.U4)] int chn,
            ref IntPtr p_result);  // 'g'

        /// <summary>
        /// Channel-scoped getter with the same ref IntPtr pattern as sdks_get_video_param.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_get_sensor_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_get_sensor_param(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.U4)] int chn,
            ref IntPtr p_result);  // 'g'

        /// <summary>
        /// Unlike sdks_get_sensor_param, this takes no channel, only the handle and one string.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_set_sensor_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_set_sensor_param(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.LPStr)] string p_sensor_para);  // 's'

        /// <summary>
        /// Takes only the handle and a channel with no payload string, unlike
        /// sdks_set_sensor_param.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_save_sensor_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_save_sensor_param(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.U4)] int chn);
        #endregion

        #region Alarm
        /// <summary>
        /// The channel, alarm-out id and control flag are signed ints, each sent as a 32-bit U4
        /// value bit for bit.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_manual_alarmout", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_manual_alarmout(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.U4)] int chn,
		[MarshalAs(UnmanagedType.U4)] int alarmout_id,
		[MarshalAs(UnmanagedType.U4)] int control_flag);
        #endregion
        #region port
        /// <summary>
        /// Handle-only getter, and no channel is passed.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_json_get_dev_port", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_json_get_dev_port(
		[MarshalAs(UnmanagedType.U4)] uint handle,
            ref IntPtr p_result);

        /// <summary>
        /// Paired setter for sdks_dev_json_get_dev_port, taking one ANSI string.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_json_set_dev_port", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_json_set_dev_port(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.LPStr)] string p_param);
        #endregion
        #region rtp_config
        /// <summary>
        /// This getter takes a channel, while its setter sdks_dev_set_net_param does not.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_get_net_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_get_net_param(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.U4)] int chn,
            ref IntPtr p_result); // 'g'

        /// <summary>
        /// Sends the handle and one ANSI string only.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_set_net_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_set_net_param(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.LPStr)] string p_param);  // 's'   
        #endregion

        #region time

        /// <summary>
        /// chn and language_id are plain ints without MarshalAs. Default int marshaling is also 4
        /// bytes, so they carry the same bits as the U4 channels used elsewhere.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_get_time_zone_cap", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_get_time_zone_cap(
	[MarshalAs(UnmanagedType.U4)] uint handle,
        int chn,
        int language_id,
            ref IntPtr p_result);  // 'g

        /// <summary>
        /// The result parameter is named result rather than p_result but is marshaled the same way,
        /// in and out.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_get_dev_time_zone", CharSet = CharSet.Ansi)]
        public static extern int sdks_get_dev_time_zone(
	[MarshalAs(UnmanagedType.U4)] uint handle,
            ref IntPtr result);// 'g'

        /// <summary>
        /// Setter paired with sdks_get_dev_time_zone, taking one ANSI string.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_set_dev_time_zone", CharSet = CharSet.Ansi)]
        public static extern int sdks_set_dev_time_zone(
	[MarshalAs(UnmanagedType.U4)] uint handle,
	[MarshalAs(UnmanagedType.LPStr)] string p_dev_time);

        /// <summary>
        /// Handle-only getter, and the written address comes back through the ref IntPtr.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_json_get_dev_time", CharSet = CharSet.Ansi)]
            public static extern int sdks_dev_json_get_dev_time(
		[MarshalAs(UnmanagedType.U4)] uint handle,
                ref IntPtr result);// 'g'

        /// <summary>
        /// Setter paired with sdks_dev_json_get_dev_time.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_json_set_dev_time", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_json_set_dev_time(
		[MarshalAs(UnmanagedType.U4)] uint handle, 
		[MarshalAs(UnmanagedType.LPStr)] string p_dev_time);// 's'   


        /// <summary>
        /// Handle-only getter, with no channel.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_json_get_dev_ntp", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_json_get_dev_ntp(
		[MarshalAs(UnmanagedType.U4)] uint handle,
            ref IntPtr p_result);

        /// <summary>
        /// Setter paired with sdks_dev_json_get_dev_ntp, taking one ANSI string.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_json_set_dev_ntp", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_json_set_dev_ntp(
		[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.LPStr)] string p_param);
        #endregion
        #region user
        /// <summary>
        /// Works in both directions in one call: a channel and an ANSI input string go in, and a
        /// result address is written back through the ref IntPtr.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_operator_privilege_user", CharSet = CharSet.Ansi)]
        public static extern int sdks_operator_privilege_user(
	[MarshalAs(UnmanagedType.U4)] uint handle,
        int chn,
	[MarshalAs(UnmanagedType.LPStr)] string p_UserList,
            ref IntPtr p_result);

        #endregion
        #region osd
        /// <summary>
        /// Channel-scoped getter with the ref IntPtr result pattern.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_get_osd_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_get_osd_param(
	[MarshalAs(UnmanagedType.U4)] uint handle,
        int chn,
            ref IntPtr p_result);// 'g'

        /// <summary>
        /// Among the set imports, this is the only one that takes a channel argument alongside its
        /// string.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_set_osd_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_set_osd_param(
	[MarshalAs(UnmanagedType.U4)] uint handle,
        int chn,
[MarshalAs(UnmanagedType.LPStr)] string p_osd_param);// 's
        #endregion

        #region Network
        #region videosystem
        /// <summary>
        /// Handle-only getter, with no channel.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_get_video_system", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_get_video_system(
	[MarshalAs(UnmanagedType.U4)] uint handle,
            ref IntPtr p_result);
        /// <summary>
        /// Setter paired with sdks_dev_get_video_system.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_set_video_system", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_set_video_system(
	[MarshalAs(UnmanagedType.U4)] uint handle,
		[MarshalAs(UnmanagedType.LPStr)] string p_param);
        #endregion

        #region port_mapping
        /// <summary>
        /// Handle-only getter for port mapping.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_get_port_mapping", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_get_port_mapping(
[MarshalAs(UnmanagedType.U4)] uint handle,
            ref IntPtr p_result);
        /// <summary>
        /// Setter paired with sdks_dev_get_port_mapping, taking one ANSI string.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_set_port_mapping", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_set_port_mapping(
[MarshalAs(UnmanagedType.U4)] uint handle,
[MarshalAs(UnmanagedType.LPStr)] string p_param);
        #endregion

        #region ip_filter
        /// <summary>
        /// Handle-only getter, with no channel.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_get_ip_filter_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_get_ip_filter_param(
[MarshalAs(UnmanagedType.U4)] uint handle,
            ref IntPtr p_result);
        /// <summary>
        /// Setter paired with sdks_get_ip_filter_param.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_set_ip_filter_param", CharSet = CharSet.Ansi)]
        public static extern int sdks_set_ip_filter_param(
[MarshalAs(UnmanagedType.U4)] uint handle,
[MarshalAs(UnmanagedType.LPStr)] string p_ip_param);
        #endregion

        #region dns
        /// <summary>
        /// This getter takes a channel, while sdks_dev_set_ddns below does not.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_get_ddns", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_get_ddns(
[MarshalAs(UnmanagedType.U4)] uint handle,
int chn,
            ref IntPtr p_result);
        /// <summary>
        /// Sends the handle and one ANSI string, with no channel.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_set_ddns", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_set_ddns(
[MarshalAs(UnmanagedType.U4)] uint handle,
[MarshalAs(UnmanagedType.LPStr)] string p_net_ddns);
        #endregion

        /// <summary>
        /// Takes a channel like sdks_dev_get_ddns, and the result address comes back through the
        /// ref IntPtr.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_dev_get_ddns_provider", CharSet = CharSet.Ansi)]
        public static extern int sdks_dev_get_ddns_provider(
[MarshalAs(UnmanagedType.U4)] uint handle,
int chn,
            ref IntPtr p_result);
        #endregion

        #region event
        #region log
        /// <summary>
        /// An ANSI input string and a result pointer travel in the same call, so the query is sent
        /// and the answer's address returned together.
        /// </summary>
        [DllImport(dllPath, CallingConvention = CallingConvention.Cdecl, SetLastError = true, EntryPoint = "sdks_get_device_log", CharSet = CharSet.Ansi)]
        public static extern int sdks_get_device_log(
[MarshalAs(UnmanagedType.U4)] uint handle,
[MarshalAs(UnmanagedType.LPStr)] string p_param,
            ref IntPtr p_result);// 'g'
        #endregion
        #endregion
        #endregion
    }
    }
