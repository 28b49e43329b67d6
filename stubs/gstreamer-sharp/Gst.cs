// Stand-in for the gstreamer-sharp binding: the Gst and Gst.Video namespace members the live view
// uses (init, element factory, pipeline, pads, bus polling and sync messages, video overlay).
using System;
using System.Runtime.InteropServices;
using GLib;

namespace Gst
{
    public enum State { VoidPending = 0, Null = 1, Ready = 2, Paused = 3, Playing = 4 }
    public enum StateChangeReturn { Failure = 0, Success = 1, Async = 2, NoPreroll = 3 }
    public enum PadLinkReturn { Ok = 0, WrongHierarchy = -1, WasLinked = -2, WrongDirection = -3, Noformat = -4, Nosched = -5, Refused = -6 }
    public enum ProgressType { Start = 0, Continue = 1, Complete = 2, Canceled = 3, Error = 4 }

    [Flags]
    public enum MessageType : uint { Eos = 1, Error = 2, Progress = 1 << 25, Any = 0xffffffff }

    public static class Application
    {
        public static void Init()
        {
            if (!Native.gst_init_check(IntPtr.Zero, IntPtr.Zero, out IntPtr error))
                throw new GException(error);
        }
    }

    /// <summary>Wraps a native GObject in the managed class matching its GType.</summary>
    internal static class Wrapper
    {
        internal static GLib.Object Wrap(IntPtr raw, bool owned)
        {
            if (raw == IntPtr.Zero) return null;
            bool Is(IntPtr type) => Native.g_type_check_instance_is_a(raw, type);
            if (Is(Native.gst_pipeline_get_type())) return new Pipeline(raw, owned);
            if (Is(Native.gst_bin_get_type())) return new Bin(raw, owned);
            if (Is(Native.gst_element_get_type())) return new Element(raw, owned);
            if (Is(Native.gst_pad_get_type())) return new Pad(raw, owned);
            if (Is(Native.gst_bus_get_type())) return new Bus(raw, owned);
            if (Is(Native.gst_object_get_type())) return new Object(raw, owned);
            return new GLib.Object(raw, owned);
        }
    }

    public class Object : GLib.Object
    {
        internal Object(IntPtr raw, bool owned) : base(raw, owned) { }
    }

    public class Element : Object
    {
        internal Element(IntPtr raw, bool owned) : base(raw, owned) { }

        public Bus Bus => (Bus)Wrapper.Wrap(Native.gst_element_get_bus(Handle), true);

        public StateChangeReturn SetState(State state) => (StateChangeReturn)Native.gst_element_set_state(Handle, (int)state);

        public Pad GetStaticPad(string name) => (Pad)Wrapper.Wrap(Native.gst_element_get_static_pad(Handle, name), true);

        public bool Link(Element dest) => Native.gst_element_link(Handle, dest.Handle);

        /// <summary>Links the elements one after the other; stops at the first failure.</summary>
        public static bool Link(params Element[] elements)
        {
            for (int i = 0; i + 1 < elements.Length; i++)
                if (!elements[i].Link(elements[i + 1]))
                    return false;
            return true;
        }
    }

    public class Bin : Element
    {
        internal Bin(IntPtr raw, bool owned) : base(raw, owned) { }

        public bool Add(params Element[] elements)
        {
            bool all = true;
            foreach (Element e in elements)
                all &= Native.gst_bin_add(Handle, e.Handle);
            return all;
        }
    }

    public class Pipeline : Bin
    {
        internal Pipeline(IntPtr raw, bool owned) : base(raw, owned) { }
        public Pipeline(string name) : base(Native.gst_pipeline_new(name), true) { }
    }

    public static class ElementFactory
    {
        /// <summary>Returns null when the factory is unknown or the element cannot be made.</summary>
        public static Element Make(string factoryName, string name) =>
            (Element)Wrapper.Wrap(Native.gst_element_factory_make(factoryName, name), true);
    }

    public class Pad : Object
    {
        internal Pad(IntPtr raw, bool owned) : base(raw, owned) { }
        public bool IsLinked => Native.gst_pad_is_linked(Handle);
        public PadLinkReturn Link(Pad sink) => (PadLinkReturn)Native.gst_pad_link(Handle, sink.Handle);
    }

    public class SyncMessageArgs : SignalArgs
    {
        public Message Message => (Message)Args[0];
    }

    public delegate void SyncMessageHandler(object o, SyncMessageArgs args);

    public class Bus : Object
    {
        internal Bus(IntPtr raw, bool owned) : base(raw, owned) { }

        public void EnableSyncMessageEmission() => Native.gst_bus_enable_sync_message_emission(Handle);

        static readonly IntPtr watchContext = Native.g_main_context_new();

        /// <summary>
        /// Adds the bus watch on a main context of its own that nothing iterates. The watch would
        /// otherwise sit on the default context, which the UI toolkit's GLib thread (started for
        /// file dialogs on Linux) runs, and that thread would take messages before Poll sees them.
        /// </summary>
        public void AddSignalWatch()
        {
            Native.g_main_context_push_thread_default(watchContext);
            Native.gst_bus_add_signal_watch(Handle);
            Native.g_main_context_pop_thread_default(watchContext);
        }

        /// <summary>Raised on the posting (streaming) thread for every message; needs EnableSyncMessageEmission.</summary>
        public event SyncMessageHandler SyncMessage
        {
            add => ConnectClosure("sync-message", (self, args) => value(Wrapper.Wrap(self, false), new SyncMessageArgs { Args = args }), value);
            remove => Disconnect(value);
        }

        /// <summary>Takes the next message of the given types, waiting up to timeout ns; null if none.</summary>
        public Message Poll(MessageType events, ulong timeout)
        {
            IntPtr msg = Native.gst_bus_timed_pop_filtered(Handle, timeout, (uint)events);
            return msg == IntPtr.Zero ? null : new Message(msg);
        }
    }

    /// <summary>Owns one reference to a GstMessage.</summary>
    public class Message : IDisposable
    {
        public IntPtr Handle { get; private set; }

        internal Message(IntPtr owned) => Handle = owned;

        ~Message() => Dispose();

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
                Native.gst_mini_object_unref(Handle);
            Handle = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        public MessageType Type => (MessageType)(uint)Marshal.ReadInt32(Handle, 64); // GstMessage.type

        public Object Src => (Object)Wrapper.Wrap(Marshal.ReadIntPtr(Handle, 80), false); // GstMessage.src

        public void ParseError(out GException gerror, out string debug)
        {
            Native.gst_message_parse_error(Handle, out IntPtr error, out IntPtr dbg);
            gerror = new GException(error);
            debug = Native.TakeString(dbg);
        }

        public void ParseProgress(out ProgressType type, out string code, out string text)
        {
            Native.gst_message_parse_progress(Handle, out int t, out IntPtr c, out IntPtr x);
            type = (ProgressType)t;
            code = Native.TakeString(c);
            text = Native.TakeString(x);
        }
    }
}

namespace Gst.Video
{
    public static class Global
    {
        [DllImport(GLib.Native.GstVideo)] static extern bool gst_is_video_overlay_prepare_window_handle_message(IntPtr msg);

        public static bool IsVideoOverlayPrepareWindowHandleMessage(Message msg) =>
            gst_is_video_overlay_prepare_window_handle_message(msg.Handle);
    }

    /// <summary>The GstVideoOverlay interface of an element (borrowed handle).</summary>
    public class VideoOverlayAdapter
    {
        [DllImport(GLib.Native.GstVideo)] static extern void gst_video_overlay_set_window_handle(IntPtr overlay, UIntPtr handle);

        readonly IntPtr handle;

        public VideoOverlayAdapter(IntPtr handle) => this.handle = handle;

        public IntPtr WindowHandle { set => gst_video_overlay_set_window_handle(handle, (UIntPtr)(ulong)value); }
    }
}
