// Stand-in for the gstreamer-sharp binding: the GLib namespace members the live view uses
// (GException, GLib.Object with property indexer and signal Connect, SignalArgs).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GLib
{
    /// <summary>A GError turned into an exception.</summary>
    public class GException : Exception
    {
        public GException(IntPtr error) : base(Marshal.PtrToStringUTF8(Marshal.ReadIntPtr(error, 8)))
        {
            Native.g_error_free(error);
        }
    }

    public class SignalArgs : EventArgs
    {
        public object[] Args { get; set; } = Array.Empty<object>();
    }

    public delegate void SignalHandler(object o, SignalArgs args);

    /// <summary>Holds one reference to a GObject, dropped when the wrapper is finalized.</summary>
    public class Object
    {
        public IntPtr Handle { get; }

        /// <summary>Takes over a reference the caller owns (sinking a floating one), or adds one.</summary>
        internal Object(IntPtr raw, bool owned)
        {
            Handle = raw;
            if (!owned || Native.g_object_is_floating(raw))
                Native.g_object_ref_sink(raw);
        }

        ~Object() => Native.g_object_unref(Handle);

        /// <summary>Sets a GObject property, converting the value to the property's own type.</summary>
        public object this[string property]
        {
            // Only a setter exists in this stub, whereas gstreamer-sharp's property indexer also
            // reads property values.
            set
            {
                IntPtr pspec = Native.g_object_class_find_property(Marshal.ReadIntPtr(Handle), property);
                if (pspec == IntPtr.Zero)
                    throw new ArgumentException($"{Marshal.PtrToStringUTF8(Native.g_type_name_from_instance(Handle))} has no property '{property}'");
                var v = new GValue();
                Native.g_value_init(ref v, Marshal.ReadIntPtr(pspec, 24)); // GParamSpec.value_type
                switch ((long)Native.g_type_fundamental(v.Type))
                {
                    case 20: Native.g_value_set_boolean(ref v, Convert.ToBoolean(value)); break;
                    case 24: Native.g_value_set_int(ref v, Convert.ToInt32(value)); break;
                    case 28: Native.g_value_set_uint(ref v, Convert.ToUInt32(value)); break;
                    case 32: Native.g_value_set_long(ref v, Convert.ToInt64(value)); break;
                    case 36: Native.g_value_set_ulong(ref v, Convert.ToUInt64(value)); break;
                    case 40: Native.g_value_set_int64(ref v, Convert.ToInt64(value)); break;
                    case 44: Native.g_value_set_uint64(ref v, Convert.ToUInt64(value)); break;
                    case 48: Native.g_value_set_enum(ref v, Convert.ToInt32(value)); break;
                    case 52: Native.g_value_set_flags(ref v, Convert.ToUInt32(value)); break;
                    case 56: Native.g_value_set_float(ref v, Convert.ToSingle(value)); break;
                    case 60: Native.g_value_set_double(ref v, Convert.ToDouble(value)); break;
                    case 64: Native.g_value_set_string(ref v, value?.ToString()); break;
                    // Any other fundamental type throws here, whereas glib-sharp's GLib.Value also
                    // converts objects, boxed types and the rest.
                    default:
                        Native.g_value_unset(ref v);
                        throw new NotSupportedException($"Property '{property}' has a type this binding does not set");
                }
                Native.g_object_set_property(Handle, property, ref v);
                Native.g_value_unset(ref v);
            }
        }

        /// <summary>Connects a handler to a signal; the signal's arguments arrive in args.Args.</summary>
        public void Connect(string signal, SignalHandler handler) =>
            ConnectClosure(signal, (self, args) => handler(Gst.Wrapper.Wrap(self, false), new SignalArgs { Args = args }));

        static readonly Dictionary<(IntPtr, Delegate), ulong> handlerIds = new();

        /// <summary>Connects through a GClosure whose marshaller converts the GValue arguments.</summary>
        internal unsafe void ConnectClosure(string signal, Action<IntPtr, object[]> callback, Delegate key = null)
        {
            IntPtr data = GCHandle.ToIntPtr(GCHandle.Alloc(callback));
            IntPtr closure = Native.g_closure_new_simple(32, data); // sizeof(GClosure)
            Native.g_closure_set_marshal(closure, (IntPtr)(delegate* unmanaged<IntPtr, IntPtr, uint, IntPtr, IntPtr, IntPtr, void>)&MarshalSignal);
            Native.g_closure_add_finalize_notifier(closure, data, (IntPtr)(delegate* unmanaged<IntPtr, IntPtr, void>)&FreeCallback);
            ulong id = Native.g_signal_connect_closure(Handle, signal, closure, false);
            if (id == 0)
                throw new ArgumentException($"Unknown signal '{signal}'");
            if (key != null)
                lock (handlerIds) handlerIds[(Handle, key)] = id;
        }

        internal void Disconnect(Delegate key)
        {
            lock (handlerIds)
                if (handlerIds.Remove((Handle, key), out ulong id))
                    Native.g_signal_handler_disconnect(Handle, id);
        }

        [UnmanagedCallersOnly]
        static void FreeCallback(IntPtr data, IntPtr closure) => GCHandle.FromIntPtr(data).Free();

        [UnmanagedCallersOnly]
        static void MarshalSignal(IntPtr closure, IntPtr ret, uint count, IntPtr values, IntPtr hint, IntPtr marshalData)
        {
            // A failing handler is written to standard error and dropped here, whereas glib-sharp
            // hands such exceptions to GLib.ExceptionManager.
            try
            {
                var callback = (Action<IntPtr, object[]>)GCHandle.FromIntPtr(Marshal.ReadIntPtr(closure, 16)).Target;
                var args = new object[count - 1];
                for (int i = 1; i < count; i++)
                    args[i - 1] = FromValue(values + i * Marshal.SizeOf<GValue>());
                callback(Native.g_value_peek_pointer(values), args);
            }
            catch (Exception e)
            {
                // An exception must not unwind into native code.
                Console.Error.WriteLine($"Unhandled exception in signal handler: {e}");
            }
        }

        /// <summary>Signal arguments: objects and messages are wrapped, other types are not used here.</summary>
        static object FromValue(IntPtr value)
        {
            IntPtr type = Marshal.ReadIntPtr(value);
            if (Native.g_type_is_a(type, 80)) // G_TYPE_OBJECT
                return Gst.Wrapper.Wrap(Native.g_value_get_object(value), false);
            if (Native.g_type_is_a(type, Native.gst_message_get_type()))
                return new Gst.Message(Native.gst_mini_object_ref(Native.g_value_get_boxed(value)));
            // Every other argument type arrives as null in this stub, whereas glib-sharp converts
            // each GValue to a managed value.
            return null;
        }
    }
}
