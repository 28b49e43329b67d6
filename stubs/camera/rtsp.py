# Stand-in for the camera's RTSP server: rtsp://user:pass@camera.host():camera.rtsp_port()/snl/live/1/{1,2,3}
# serves live test patterns encoded in the codec each stream's settings name (H264, H265, MJPEG),
# with basic auth checked against the camera's users. GstRtspServer on a GLib loop in a background thread.
import base64, threading
import gi
gi.require_version("Gst", "1.0")
gi.require_version("GstRtsp", "1.0")
gi.require_version("GstRtspServer", "1.0")
from gi.repository import GLib, Gst, GstRtsp, GstRtspServer

# Device codec codes (v_enc) as the app reads them (Helpers/HelperMethods.cs).
CODEC = {1: "h264", 4: "h264", 5: "h264", 7: "h265", 8: "h265", 9: "h265", 2: "mjpeg"}
ENCODER = {
    "h264": "x264enc tune=zerolatency speed-preset=ultrafast key-int-max={gop} bitrate={kbps} "
            "! rtph264pay name=pay0 pt=96 config-interval=-1",
    "h265": "x265enc tune=zerolatency speed-preset=ultrafast key-int-max={gop} bitrate={kbps} "
            "! rtph265pay name=pay0 pt=96 config-interval=-1",
    "mjpeg": "jpegenc quality=80 ! rtpjpegpay name=pay0 pt=26",
}
MAX_W, MAX_FPS, MAX_KBPS = 640, 15, 2048  # test pattern is scaled down to spare the CPU

_cam = None
_server = None
_source = 0
_token = None


def _stream(n):
    """Settings of stream n (1-based, in the order the SDK returns them), or None."""
    with _cam.lock:
        d = _cam.state["streams"]["data"]
        return dict(d[n - 1]) if len(d) >= n else None


def launch(n):
    s = _stream(n) or {}
    w, h = s.get("width") or 1280, s.get("height") or 720
    while w > MAX_W:
        w, h = w // 2, h // 2
    fps = max(1, min(s.get("fps") or MAX_FPS, MAX_FPS))
    codec = CODEC.get(s.get("v_enc"), "mjpeg")
    enc = ENCODER[codec].format(gop=max(1, min(s.get("if_int") or fps, 2 * fps)),
                                kbps=max(64, min(s.get("bps") or 1024, MAX_KBPS)))
    return ("videotestsrc is-live=true pattern=%d ! video/x-raw,format=I420,width=%d,height=%d,framerate=%d/1 "
            "! timeoverlay text=\"stream %d %s %dx%d\" halignment=left valignment=top ! %s"
            % ((0, 18, 24)[(n - 1) % 3], w & ~1, h & ~1, fps, n, codec.upper(), s.get("width", 0), s.get("height", 0), enc))


class _Factory(GstRtspServer.RTSPMediaFactory):
    """Builds each client's media from the stream's settings at connect time (codec changes apply to new sessions)."""

    def __init__(self, n):
        super().__init__()
        self.n = n
        self.add_role_from_structure(Gst.Structure.from_string(
            "user, media.factory.access=(boolean)true, media.factory.construct=(boolean)true")[0])

    def do_create_element(self, url):
        return Gst.parse_launch("( %s )" % launch(self.n))


class _Auth(GstRtspServer.RTSPAuth):
    """Basic auth: the presented credentials are checked with the camera on every request."""

    def do_authenticate(self, ctx):
        res, hdr = ctx.request.get_header(GstRtsp.RTSPHeaderField.AUTHORIZATION, 0)
        if res == GstRtsp.RTSPResult.OK and hdr and hdr.startswith("Basic "):
            basic = hdr[6:].strip()
            self.remove_basic(basic)
            try:
                user, _, pw = base64.b64decode(basic).decode().partition(":")
            except ValueError:
                user = None
            if user is not None and _cam.alive.is_set() and _cam.check_login(user, pw):
                self.add_basic(basic, _token)
        return GstRtspServer.RTSPAuth.do_authenticate(self, ctx)


def _drop_clients():
    if _server:
        _server.client_filter(lambda srv, client, *a: (client.close(), GstRtspServer.RTSPFilterResult.REMOVE)[1])


def _serve():
    """(Re)creates the server on the current RTSP port; runs on the GLib loop."""
    global _server, _source
    _stop()
    _server = GstRtspServer.RTSPServer(address=_cam.host(), service=str(_cam.rtsp_port()))
    _server.set_auth(_Auth())
    mounts = _server.get_mount_points()
    for n in (1, 2, 3):
        mounts.add_factory("/snl/live/1/%d" % n, _Factory(n))
    _source = _server.attach(None)
    if not _source:
        _cam.event("RTSP cannot listen on %s:%d" % (_cam.host(), _cam.rtsp_port()))
        _server = None
    return False


def _stop():
    global _server
    if _server:
        GLib.source_remove(_source)
        _drop_clients()
        _server = None
    return False


def start(cam):
    global _cam, _token
    _cam = cam
    Gst.init(None)
    _token = GstRtspServer.RTSPToken()
    _token.set_string("media.factory.role", "user")
    GLib.idle_add(_serve)
    threading.Thread(target=GLib.MainLoop().run, daemon=True).start()


def stop(cam):
    GLib.idle_add(_stop)


def restart(cam):
    global _cam
    _cam = cam
    GLib.idle_add(_serve)
