// Stand-in for the gstreamer-sharp binding: P/Invoke declarations into the system GLib, GObject,
// GStreamer and GStreamer video libraries (64-bit Linux layouts).
using System;
using System.Runtime.InteropServices;

namespace GLib
{
    /// <summary>
    /// The struct is a bare layout only, whereas glib-sharp's public GLib.Value also converts to
    /// and from managed values; here the indexer and FromValue do that.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct GValue { public IntPtr Type; public long Data1, Data2; }

    internal static class Native
    {
        /// <summary>
        /// These are fixed Linux library names, so this stub loads only where they exist, whereas
        /// gstreamer-sharp also runs on Windows and macOS.
        /// </summary>
        const string Glib = "libglib-2.0.so.0", Gobj = "libgobject-2.0.so.0", Gst = "libgstreamer-1.0.so.0";
        internal const string GstVideo = "libgstvideo-1.0.so.0";

        [DllImport(Glib)] internal static extern void g_free(IntPtr p);
        [DllImport(Glib)] internal static extern void g_error_free(IntPtr error);
        [DllImport(Glib)] internal static extern IntPtr g_main_context_new();
        [DllImport(Glib)] internal static extern void g_main_context_push_thread_default(IntPtr context);
        [DllImport(Glib)] internal static extern void g_main_context_pop_thread_default(IntPtr context);

        [DllImport(Gobj)] internal static extern IntPtr g_object_ref_sink(IntPtr obj);
        [DllImport(Gobj)] internal static extern bool g_object_is_floating(IntPtr obj);
        [DllImport(Gobj)] internal static extern void g_object_unref(IntPtr obj);
        [DllImport(Gobj)] internal static extern IntPtr g_object_class_find_property(IntPtr klass, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
        [DllImport(Gobj)] internal static extern void g_object_set_property(IntPtr obj, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, ref GValue value);
        [DllImport(Gobj)] internal static extern IntPtr g_type_name_from_instance(IntPtr instance);
        [DllImport(Gobj)] internal static extern IntPtr g_type_fundamental(IntPtr type);
        [DllImport(Gobj)] internal static extern bool g_type_is_a(IntPtr type, IntPtr isA);
        [DllImport(Gobj)] internal static extern bool g_type_check_instance_is_a(IntPtr instance, IntPtr type);
        [DllImport(Gobj)] internal static extern IntPtr g_value_init(ref GValue value, IntPtr type);
        [DllImport(Gobj)] internal static extern void g_value_unset(ref GValue value);
        [DllImport(Gobj)] internal static extern void g_value_set_boolean(ref GValue value, bool v);
        [DllImport(Gobj)] internal static extern void g_value_set_int(ref GValue value, int v);
        [DllImport(Gobj)] internal static extern void g_value_set_uint(ref GValue value, uint v);
        [DllImport(Gobj)] internal static extern void g_value_set_long(ref GValue value, long v);
        [DllImport(Gobj)] internal static extern void g_value_set_ulong(ref GValue value, ulong v);
        [DllImport(Gobj)] internal static extern void g_value_set_int64(ref GValue value, long v);
        [DllImport(Gobj)] internal static extern void g_value_set_uint64(ref GValue value, ulong v);
        [DllImport(Gobj)] internal static extern void g_value_set_enum(ref GValue value, int v);
        [DllImport(Gobj)] internal static extern void g_value_set_flags(ref GValue value, uint v);
        [DllImport(Gobj)] internal static extern void g_value_set_float(ref GValue value, float v);
        [DllImport(Gobj)] internal static extern void g_value_set_double(ref GValue value, double v);
        [DllImport(Gobj)] internal static extern void g_value_set_string(ref GValue value, [MarshalAs(UnmanagedType.LPUTF8Str)] string v);
        [DllImport(Gobj)] internal static extern IntPtr g_value_get_object(IntPtr value);
        [DllImport(Gobj)] internal static extern IntPtr g_value_get_boxed(IntPtr value);
        [DllImport(Gobj)] internal static extern IntPtr g_value_peek_pointer(IntPtr value);
        [DllImport(Gobj)] internal static extern IntPtr g_closure_new_simple(uint size, IntPtr data);
        [DllImport(Gobj)] internal static extern void g_closure_set_marshal(IntPtr closure, IntPtr marshal);
        [DllImport(Gobj)] internal static extern void g_closure_add_finalize_notifier(IntPtr closure, IntPtr data, IntPtr notify);
        [DllImport(Gobj)] internal static extern ulong g_signal_connect_closure(IntPtr instance, [MarshalAs(UnmanagedType.LPUTF8Str)] string signal, IntPtr closure, bool after);
        [DllImport(Gobj)] internal static extern void g_signal_handler_disconnect(IntPtr instance, ulong id);

        [DllImport(Gst)] internal static extern bool gst_init_check(IntPtr argc, IntPtr argv, out IntPtr error);
        [DllImport(Gst)] internal static extern IntPtr gst_object_get_type();
        [DllImport(Gst)] internal static extern IntPtr gst_element_get_type();
        [DllImport(Gst)] internal static extern IntPtr gst_bin_get_type();
        [DllImport(Gst)] internal static extern IntPtr gst_pipeline_get_type();
        [DllImport(Gst)] internal static extern IntPtr gst_pad_get_type();
        [DllImport(Gst)] internal static extern IntPtr gst_bus_get_type();
        [DllImport(Gst)] internal static extern IntPtr gst_message_get_type();
        [DllImport(Gst)] internal static extern IntPtr gst_element_factory_make([MarshalAs(UnmanagedType.LPUTF8Str)] string factory, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
        [DllImport(Gst)] internal static extern IntPtr gst_pipeline_new([MarshalAs(UnmanagedType.LPUTF8Str)] string name);
        [DllImport(Gst)] internal static extern bool gst_bin_add(IntPtr bin, IntPtr element);
        [DllImport(Gst)] internal static extern bool gst_element_link(IntPtr src, IntPtr dest);
        [DllImport(Gst)] internal static extern int gst_element_set_state(IntPtr element, int state);
        [DllImport(Gst)] internal static extern IntPtr gst_element_get_bus(IntPtr element);
        [DllImport(Gst)] internal static extern IntPtr gst_element_get_static_pad(IntPtr element, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);
        [DllImport(Gst)] internal static extern bool gst_pad_is_linked(IntPtr pad);
        [DllImport(Gst)] internal static extern int gst_pad_link(IntPtr src, IntPtr sink);
        [DllImport(Gst)] internal static extern void gst_bus_enable_sync_message_emission(IntPtr bus);
        [DllImport(Gst)] internal static extern void gst_bus_add_signal_watch(IntPtr bus);
        [DllImport(Gst)] internal static extern IntPtr gst_bus_timed_pop_filtered(IntPtr bus, ulong timeout, uint types);
        [DllImport(Gst)] internal static extern IntPtr gst_mini_object_ref(IntPtr obj);
        [DllImport(Gst)] internal static extern void gst_mini_object_unref(IntPtr obj);
        [DllImport(Gst)] internal static extern void gst_message_parse_error(IntPtr msg, out IntPtr error, out IntPtr debug);
        [DllImport(Gst)] internal static extern void gst_message_parse_progress(IntPtr msg, out int type, out IntPtr code, out IntPtr text);

        /// <summary>Copies a UTF-8 C string that the caller owns, then frees it.</summary>
        internal static string TakeString(IntPtr p)
        {
            string s = Marshal.PtrToStringUTF8(p);
            g_free(p);
            return s;
        }
    }
}
