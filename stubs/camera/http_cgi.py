# Stand-in for the camera's built-in web server CGI (the part Services/HttpServices.cs calls):
# /cgi-bin/param.cgi (get/set IOAlarm self-clean schedule, set alarmOut) and /cgi-bin/alarm.cgi
# (manualControl of alarm output 1) on camera.host():camera.http_port(), over camera.state["trigger"].
# Replies are "Key=value\r\n" lines or "OK\r\n"; failures are "Error=<code>\r\n".
import json, threading, time, urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

IOALARM = ["ScheduledSelfClean", "TimedSelfClean", "TimeOneHours", "TimeOneMinutes", "TimeTwoHours",
           "TimeTwoMinutes", "TimeThreeHours", "TimeThreeMinutes", "TimeInterval"]
RANGES = {"Hours": (-1, 23), "Minutes": (-1, 59), "TimeInterval": (0, 1440), "alarmTime": (1, 100000)}
# What the alarm output's pulse length (alarmTime, ms) selects on the attached cleaning/LED unit;
# the app's CameraServices.AlarmDuration* constants.
ACTIONS = {300: "self-clean", 900: "LED power mode toggle", 1700: "LED off/on toggle", 3300: "hardware reset"}
ERR_LOGIN, ERR_PARAM, ERR_UNKNOWN = 401, 400, 404
# The cleaning/LED unit wired to alarm output 1 (outside the camera, so not part of camera.state).
unit = {"LedPowerMode": 0, "LedOn": True, "Fired": 0}

_server = None
_cam = None


def _value(key, text, old):
    # Values are JSON literals; booleans stay booleans and numbers numbers, within the key's range.
    v = json.loads(text)
    if isinstance(old, bool) != isinstance(v, bool) or not isinstance(v, int):
        raise ValueError(key)
    lo, hi = next((r for k, r in RANGES.items() if key.endswith(k)), (-2**31, 2**31 - 1))
    if not lo <= v <= hi:
        raise ValueError(key)
    return v


def _set(trig, q, keys):
    trig.update({k: _value(k, q[k], trig.get(k, 0)) for k in keys if k in q})


def _fire(cam, t):
    if t == 900:
        unit["LedPowerMode"] ^= 1
    elif t == 1700:
        unit["LedOn"] = not unit["LedOn"]
    elif t == 3300:
        unit.update(LedPowerMode=0, LedOn=True)
    unit["Fired"] += 1
    cam.event("alarm out 1 pulsed %d ms: %s (LED power mode %d, LED %s)" % (
        t, ACTIONS.get(t, "no action"), unit["LedPowerMode"], "on" if unit["LedOn"] else "off"))


def _scheduler(cam):
    """The camera runs the self-clean on its own: at the scheduled device-clock times and every
    TimeInterval minutes when timed self-clean is on."""
    last_minute, last_timed = None, time.monotonic()
    while True:
        time.sleep(5)
        with cam.lock:
            t, now = dict(cam.state["trigger"]), cam.now()
        if not cam.alive.is_set():
            continue
        slots = [(t[n + "Hours"], t[n + "Minutes"]) for n in ("TimeOne", "TimeTwo", "TimeThree")]
        minute = now.strftime("%Y%m%d%H%M")
        if t["ScheduledSelfClean"] and minute != last_minute and (now.hour, now.minute) in slots:
            cam.event("self-clean (scheduled %02d:%02d)" % (now.hour, now.minute))
        last_minute = minute
        if not t["TimedSelfClean"] or t["TimeInterval"] <= 0:
            last_timed = time.monotonic()
        elif time.monotonic() - last_timed >= 60 * t["TimeInterval"]:
            last_timed = time.monotonic()
            cam.event("self-clean (every %d min)" % t["TimeInterval"])


def handle(cam, path, q):
    """Answers one CGI request; q maps names to single values."""
    if not cam.check_login(q.get("userName", ""), q.get("password", "")):
        return "Error=%d\r\n" % ERR_LOGIN
    act, typ = q.get("action"), q.get("type")
    with cam.lock:
        trig = cam.state["trigger"]
        try:
            if path == "/cgi-bin/param.cgi" and act == "get" and typ == "IOAlarm":
                return "".join("%s=%s\r\n" % (k, json.dumps(trig[k])) for k in IOALARM)
            if path == "/cgi-bin/param.cgi" and act == "set" and typ == "IOAlarm":
                _set(trig, q, IOALARM)
                return "OK\r\n"
            if path == "/cgi-bin/param.cgi" and act == "set" and typ == "alarmOut":
                if q.get("alarmOutID") != "1" or "alarmTime" not in q:
                    return "Error=%d\r\n" % ERR_PARAM
                _set(trig, q, ["alarmTime"])
                return "OK\r\n"
            if path == "/cgi-bin/alarm.cgi" and act == "manualControl":
                if q.get("alarmOutID") != "1" or q.get("controlFlag") not in ("0", "1"):
                    return "Error=%d\r\n" % ERR_PARAM
                if q["controlFlag"] == "1":
                    _fire(cam, trig.get("alarmTime", 0))
                return "OK\r\n"
        except ValueError:
            return "Error=%d\r\n" % ERR_PARAM
    return "Error=%d\r\n" % ERR_UNKNOWN


class _Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        if not _cam.alive.is_set():  # rebooting
            self.close_connection = True
            return
        u = urllib.parse.urlsplit(self.path)
        q = {k: v[0] for k, v in urllib.parse.parse_qs(u.query, keep_blank_values=True).items()}
        body = handle(_cam, u.path, q).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *a):
        pass


def start(cam):
    global _server, _cam
    if _cam is None:
        threading.Thread(target=_scheduler, args=(cam,), daemon=True).start()
    _cam = cam
    try:
        _server = ThreadingHTTPServer((cam.host(), cam.http_port()), _Handler)
    except OSError as e:
        cam.event("HTTP CGI cannot listen on %s:%d: %s" % (cam.host(), cam.http_port(), e))
        return
    _server.daemon_threads = True
    threading.Thread(target=_server.serve_forever, daemon=True).start()


def stop(cam):
    global _server
    if _server:
        _server.shutdown()
        _server.server_close()
        _server = None


def restart(cam):
    stop(cam)
    start(cam)
