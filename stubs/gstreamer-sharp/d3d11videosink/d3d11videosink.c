/* Stand-in for the Windows-only Direct3D 11 video sink (d3d11videosink): an element of that name
 * that draws into an X11 window through Debian's ximagesink. It is a bin holding an ximagesink
 * (a direct subclass would have to load the ximagesink plugin from inside this plugin's init,
 * which GStreamer's plugin loading lock does not allow). The child posts the prepare-window-handle
 * message itself, the bin also implements GstVideoOverlay by forwarding to the child, and the
 * base sink properties the app sets (sync, async) are forwarded to the child. */
#define PACKAGE "d3d11videosink-standin"
#include <gst/gst.h>
#include <gst/video/videooverlay.h>

typedef struct { GstBin bin; GstElement *sink; } GstD3D11VideoSink;
typedef struct { GstBinClass parent_class; } GstD3D11VideoSinkClass;
enum { PROP_0, PROP_SYNC, PROP_ASYNC };

static void overlay_init (GstVideoOverlayInterface *iface);
G_DEFINE_TYPE_WITH_CODE (GstD3D11VideoSink, gst_d3d11_video_sink, GST_TYPE_BIN,
    G_IMPLEMENT_INTERFACE (GST_TYPE_VIDEO_OVERLAY, overlay_init))

static GstStaticPadTemplate sink_template = GST_STATIC_PAD_TEMPLATE ("sink", GST_PAD_SINK,
    GST_PAD_ALWAYS, GST_STATIC_CAPS ("video/x-raw"));

static void set_window_handle (GstVideoOverlay *overlay, guintptr handle)
{
  GstD3D11VideoSink *self = (GstD3D11VideoSink *) overlay;
  if (self->sink)
    gst_video_overlay_set_window_handle (GST_VIDEO_OVERLAY (self->sink), handle);
}

static void expose (GstVideoOverlay *overlay)
{
  GstD3D11VideoSink *self = (GstD3D11VideoSink *) overlay;
  if (self->sink)
    gst_video_overlay_expose (GST_VIDEO_OVERLAY (self->sink));
}

static void overlay_init (GstVideoOverlayInterface *iface)
{
  iface->set_window_handle = set_window_handle;
  iface->expose = expose;
}

static const char *prop_name (guint id) { return id == PROP_SYNC ? "sync" : "async"; }

static void set_property (GObject *obj, guint id, const GValue *value, GParamSpec *pspec)
{
  GstD3D11VideoSink *self = (GstD3D11VideoSink *) obj;
  if (self->sink)
    g_object_set_property (G_OBJECT (self->sink), prop_name (id), value);
}

static void get_property (GObject *obj, guint id, GValue *value, GParamSpec *pspec)
{
  GstD3D11VideoSink *self = (GstD3D11VideoSink *) obj;
  if (self->sink)
    g_object_get_property (G_OBJECT (self->sink), prop_name (id), value);
}

static void gst_d3d11_video_sink_init (GstD3D11VideoSink *self)
{
  self->sink = gst_element_factory_make ("ximagesink", NULL);
  if (!self->sink) {
    g_warning ("d3d11videosink stand-in: ximagesink (gstreamer1.0-x) is not available");
    return;
  }
  gst_bin_add (GST_BIN (self), self->sink);
  GstPad *target = gst_element_get_static_pad (self->sink, "sink");
  gst_element_add_pad (GST_ELEMENT (self),
      gst_ghost_pad_new_from_template ("sink", target, gst_static_pad_template_get (&sink_template)));
  gst_object_unref (target);
  GST_OBJECT_FLAG_SET (self, GST_ELEMENT_FLAG_SINK);
}

static void gst_d3d11_video_sink_class_init (GstD3D11VideoSinkClass *klass)
{
  GObjectClass *oclass = G_OBJECT_CLASS (klass);
  oclass->set_property = set_property;
  oclass->get_property = get_property;
  g_object_class_install_property (oclass, PROP_SYNC, g_param_spec_boolean ("sync", "Sync",
      "Sync on the clock", TRUE, G_PARAM_READWRITE | G_PARAM_STATIC_STRINGS));
  g_object_class_install_property (oclass, PROP_ASYNC, g_param_spec_boolean ("async", "Async",
      "Go asynchronously to PAUSED", TRUE, G_PARAM_READWRITE | G_PARAM_STATIC_STRINGS));
  gst_element_class_add_static_pad_template (GST_ELEMENT_CLASS (klass), &sink_template);
  gst_element_class_set_static_metadata (GST_ELEMENT_CLASS (klass), "Direct3D11 video sink (X11 stand-in)",
      "Sink/Video", "Draws video into an X11 window through ximagesink", "stand-in");
}

static gboolean plugin_init (GstPlugin *plugin)
{
  return gst_element_register (plugin, "d3d11videosink", GST_RANK_NONE, gst_d3d11_video_sink_get_type ());
}

GST_PLUGIN_DEFINE (GST_VERSION_MAJOR, GST_VERSION_MINOR, d3d11videosink,
    "Stand-in for the Direct3D 11 video sink, drawing through the X11 sink",
    plugin_init, "1.0", "LGPL", "stand-in", "local")
