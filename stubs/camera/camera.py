#!/usr/bin/python3
"""Stand-in for the IP camera itself: holds the device state (seeded from factory.json), runs its
clock, and serves the native SDK protocol (stubs/camera-sdk/sdk.c) on the control port: one JSON
line per request {"fn":"sdks_xxx","args":[...]}, one JSON line reply {"status":N,"result":str|null}.
The HTTP CGI and RTSP servers are the optional sibling modules http_cgi.py and rtsp.py, started
with this Camera object.  Usage: /usr/bin/python3 camera.py [--state-dir DIR]"""
import argparse, base64, datetime, hashlib, importlib, json, os, re, socket, sys, threading, time, traceback

HERE = os.path.dirname(os.path.abspath(__file__))
REBOOT_SECONDS = 3
GROUPS = ("Administrators", "Operator", "Media user")  # the group names the app sends
# privilege a session needs for a call (the codes the app grants per user)
NEEDS = {"sdks_set_sensor_param": "9100000002", "sdks_save_sensor_param": "9100000002",
         "sdks_get_device_log": "9600000001",
         "sdks_dev_reboot": "9500000002", "sdks_dev_reset": "9500000002", "sdks_update_ipc": "9500000002"}
SETTINGS_PRIV = "9500000001"
camera = None


def log(*a):
    print(time.strftime("%H:%M:%S"), "camera:", *a, file=sys.stderr, flush=True)


def flag(v):
    return 1 if v in (True, 1, "1", "true", "True") else 0


def merge(dst, src, convert=None):
    """Copies the keys dst already has from src (matched ignoring case), keeping dst's types."""
    keys = {k.lower(): k for k in dst}
    for k, v in src.items():
        k = keys.get(k.lower())
        if k is None or v is None:
            continue
        old = dst[k]
        if isinstance(old, bool):
            v = bool(flag(v))
        elif isinstance(old, int):
            v = int(v)
        elif isinstance(old, str):
            v = str(v)
        dst[k] = v


def parse_codes(param):
    if not re.fullmatch(r"(\(-?\d+,-?\d+\))*", param):
        raise ValueError("bad sensor param")
    return {int(a): int(b) for a, b in re.findall(r"\((-?\d+),(-?\d+)\)", param)}


def format_codes(codes):
    return "".join("(%d,%d)" % kv for kv in codes.items())


def valid_ip(s):
    return bool(re.fullmatch(r"(25[0-5]|2[0-4]\d|1?\d?\d)(\.(25[0-5]|2[0-4]\d|1?\d?\d)){3}", str(s)))


class Session:
    def __init__(self, sock):
        self.sock, self.user = sock, None


class Camera:
    def __init__(self, seed_path):
        self.seed_path = seed_path
        self.lock = threading.RLock()
        self.alive = threading.Event()       # cleared while the camera reboots
        self.state = self.load_seed()
        self.saved_sensor = self.state["sensor"]["param"]
        self.clock_offset = 0.0              # seconds between the device clock and its zone's real time
        self.sessions = []
        self.events = []                     # the device log
        self.firmware = []                   # installed firmware images (name, size, sha256, time)
        self.modules = []
        self.listener = None
        self.generation = 0

    def load_seed(self):
        with open(self.seed_path, encoding="utf-8") as f:
            return json.load(f)

    # ---- interface for the sibling modules ----
    def check_login(self, user, password):
        with self.lock:
            u = self.find_user(user)
            return bool(u and user and u["password"] == password)

    def http_port(self):
        return self.state["ports"]["HttpPort"]

    def rtsp_port(self):
        return self.state["ports"]["RTSPPort"]

    def control_port(self):
        return self.state["ports"]["ControlPort"]

    def host(self):
        """The address the camera serves on: its configured IP when that is a loopback address."""
        ip = self.state["network"]["data"][0]["ip"]
        return ip if ip.startswith("127.") else "127.0.0.1"

    def now(self):
        """The device clock (local time of its time zone)."""
        with self.lock:
            name = next((z["TimeZoneName"] for z in self.state["time_zone_cap"]["TimeZoneAbility"]
                         if z["TimeZoneID"] == self.state["time_zone"]["timeZone"]), "")
        m = re.search(r"GMT([+-])(\d\d):(\d\d)", name)
        zone = (1 if m.group(1) == "+" else -1) * (int(m.group(2)) * 60 + int(m.group(3))) if m else 0
        utc = datetime.datetime.now(datetime.timezone.utc).replace(tzinfo=None)
        return utc + datetime.timedelta(minutes=zone, seconds=self.clock_offset)

    def event(self, text):
        with self.lock:
            self.events.append({"time": self.now().strftime("%Y-%m-%d %H:%M:%S"), "desc": text})
            del self.events[:-500]
        log(text)

    def find_user(self, name):
        return next((u for u in self.state["users"] if u["user_name"] == name), None)

    # ---- network side ----
    def listen(self):
        s = socket.socket()
        s.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        s.bind((self.host(), self.control_port()))
        s.listen(16)
        s.settimeout(0.5)
        with self.lock:
            self.generation += 1
            self.listener, gen = s, self.generation
        threading.Thread(target=self.accept_loop, args=(s, gen), daemon=True).start()
        log("control port listening on %s:%d" % (self.host(), self.control_port()))

    def accept_loop(self, s, gen):
        while self.generation == gen:
            try:
                c, _ = s.accept()
            except socket.timeout:
                continue
            except OSError:
                break
            c.settimeout(None)
            threading.Thread(target=self.serve, args=(Session(c),), daemon=True).start()
        s.close()

    def serve(self, ses):
        with self.lock:
            if not self.alive.is_set():
                ses.sock.close()
                return
            self.sessions.append(ses)
        f = ses.sock.makefile("rb")
        try:
            for line in f:
                try:
                    req = json.loads(line.decode("utf-8", "replace"))
                    fn, args = req["fn"], req.get("args", [])
                except (ValueError, KeyError, TypeError):
                    break
                status, result, after = self.dispatch(ses, fn, args)
                ses.sock.sendall((json.dumps({"status": status, "result": result}) + "\n").encode())
                if after:
                    after()
                if ses.user is None:
                    break
        except OSError:
            pass
        finally:
            with self.lock:
                if ses in self.sessions:
                    self.sessions.remove(ses)
            try:
                ses.sock.close()
            except OSError:
                pass

    def drop(self, ses):
        try:
            ses.sock.shutdown(socket.SHUT_RDWR)
        except OSError:
            pass

    def dispatch(self, ses, fn, args):
        with self.lock:
            if fn == "sdks_dev_conn":
                ok = self.alive.is_set() and len(args) == 2 and self.check_login(*args)
                ses.user = args[0] if ok else None
                self.event("login %s %s" % (args[0] if args else "?", "ok" if ok else "refused"))
                return (0 if ok else -1), None, None
            h = getattr(self, "do_" + fn[5:], None) if fn.startswith("sdks_") else None
            user = self.find_user(ses.user)
            if h is None or user is None or not self.alive.is_set():
                return -1, None, None
            need = NEEDS.get(fn, SETTINGS_PRIV if "_set_" in fn else None)
            if need and need not in [p["privilege"] for p in user["privilege_list"]]:
                return -3, None, None
            try:
                r = h(ses, *args)
            except Exception:
                log("%s%s failed:\n%s" % (fn, repr(args)[:200], traceback.format_exc()))
                return -1, None, None
            status, r, after = (r + (None,) * (3 - len(r))) if isinstance(r, tuple) else (0, r, None)
            return status, (None if r is None else json.dumps(r)), after

    def reboot(self, why, delay=REBOOT_SECONDS):
        """Drops every session, refuses connections for `delay` seconds, then serves again on the
        (possibly new) address and ports and tells the sibling modules."""
        with self.lock:
            if not self.alive.is_set():
                return
            self.alive.clear()
            self.event("reboot (%s)" % why)
            self.generation += 1             # stops the accept loop, which closes the listener
            try:
                self.listener.shutdown(socket.SHUT_RDWR)
            except OSError:
                pass
            for ses in list(self.sessions):
                self.drop(ses)
            self.state["sensor"]["param"] = self.saved_sensor
        self.call_modules("stop")
        threading.Thread(target=self.boot, args=(delay,), daemon=True).start()

    def boot(self, delay=0):
        time.sleep(delay)
        while True:
            try:
                self.listen()
                break
            except OSError as e:
                log("cannot listen on %s:%d (%s), retrying" % (self.host(), self.control_port(), e))
                time.sleep(1)
        self.alive.set()
        if delay:
            self.call_modules("restart")

    def call_modules(self, name):
        for m in self.modules:
            if hasattr(m, name):
                try:
                    getattr(m, name)(self)
                except Exception:
                    log("%s.%s failed:\n%s" % (m.__name__, name, traceback.format_exc()))

    # ---- SDK calls: do_<name without "sdks_">(session, *args) -> result | (status, result, after) ----
    def do_dev_json_get_general_info(self, ses):
        g = dict(self.state["general"], DeviceIP=self.state["network"]["data"][0]["ip"], DevicePort=self.control_port())
        return g

    def do_dev_json_set_dev_name(self, ses, s):
        name = json.loads(s)["Name"]
        if not isinstance(name, str) or len(name) > 32:
            return -1,
        self.state["general"]["DeviceName"] = name
        self.event("device name set to %r" % name)

    def do_get_video_param(self, ses, chn):
        data = [i for i in self.state["streams"]["data"] if i["chn"] == chn]
        return {"data": data} if data else (-1,)

    def do_set_video_param(self, ses, s):
        new = json.loads(s)
        cur = next((i for i in self.state["streams"]["data"] if i["chn"] == new.get("chn") and i["stream"] == new.get("stream")), None)
        if cur is None:
            return -1,
        item = dict(cur)
        merge(item, {k: v for k, v in new.items() if k in cur})
        caps = [c for cl in self.state["video_cap"]["video_cap_list"] for b in cl["base_stream_list"] if b["stream_id"] == item["stream"]
                for e in b["encoder_param"] if e["en_type"] == item["v_enc"] for c in e["base_cap"]
                if (c["width"], c["height"]) == (item["width"], {576: 480, 288: 240}.get(item["height"], item["height"]))]  # PAL D1/CIF
        if not caps:
            return -1,                       # codec or resolution this stream cannot encode
        c = caps[0]
        item["fps"] = min(max(item["fps"], c["min_fps"]), c["max_fps"])
        item["bps"] = min(max(item["bps"], c["min_bps"]), c["max_bps"])
        cur.update(item)

    def do_dev_get_video_cap(self, ses, chn):
        return self.state["video_cap"]

    def do_get_sensor_param(self, ses, chn):
        return {"channel_id": chn, "param": self.state["sensor"]["param"]}

    def do_set_sensor_param(self, ses, s):
        codes = parse_codes(self.state["sensor"]["param"])
        codes.update(parse_codes(json.loads(s)["param"]))
        self.state["sensor"]["param"] = format_codes(codes)

    def do_save_sensor_param(self, ses, chn):
        self.saved_sensor = self.state["sensor"]["param"]

    def do_modify_password_param(self, ses, s):
        req, u = json.loads(s), self.find_user(ses.user)
        new = req.get("newPassword") or ""
        if req.get("oldPassword") != u["password"] or not 0 < len(new) <= 32:
            return -1,
        u["password"] = new
        self.event("password of %s changed" % u["user_name"])

    def do_dev_manual_alarmout(self, ses, chn, out_id, control):
        self.event("alarm out %d on channel %d set to %d" % (out_id, chn, control))

    def do_dev_json_get_dev_port(self, ses):
        return self.state["ports"]

    def do_dev_json_set_dev_port(self, ses, s):
        ports = dict(self.state["ports"])
        merge(ports, json.loads(s))
        if any(not 0 <= v <= 65535 for v in ports.values()) or not all(ports[k] for k in ("ControlPort", "HttpPort", "RTSPPort")) \
                or len({ports["ControlPort"], ports["HttpPort"], ports["RTSPPort"]}) < 3:
            return -1,
        if ports == self.state["ports"]:
            return 0,
        self.state["ports"] = ports
        return 0, None, lambda: self.reboot("port settings changed")

    def do_dev_get_net_param(self, ses, chn):
        return self.state["network"]

    def do_dev_set_net_param(self, ses, s):
        # takes effect (new listening address) when the camera next reboots, as the app then asks for
        item = dict(self.state["network"]["data"][0])
        merge(item, json.loads(s)["data"][0])
        if not all(valid_ip(item[k]) for k in ("ip", "netmask", "gw", "dns1", "dns2")):
            return -1,
        self.state["network"]["data"][0] = item

    def do_dev_get_time_zone_cap(self, ses, chn, language):
        return self.state["time_zone_cap"]

    def do_get_dev_time_zone(self, ses):
        return self.state["time_zone"]

    def do_set_dev_time_zone(self, ses, s):
        tz = dict(self.state["time_zone"])
        merge(tz, json.loads(s))
        if tz["timeZone"] not in [z["TimeZoneID"] for z in self.state["time_zone_cap"]["TimeZoneAbility"]]:
            return -1,
        self.state["time_zone"] = tz

    def do_dev_json_get_dev_time(self, ses):
        t = self.now()
        return {"Year": t.year, "Month": t.month, "Day": t.day, "Hour": t.hour, "Minute": t.minute, "Second": t.second}

    def do_dev_json_set_dev_time(self, ses, s):
        d = {k.lower(): v for k, v in json.loads(s).items()}
        t = datetime.datetime(*(int(d[k]) for k in ("year", "month", "day", "hour", "minute", "second")))
        self.clock_offset += (t - self.now()).total_seconds()
        self.event("clock set to %s" % t)

    def do_dev_json_get_dev_ntp(self, ses):
        return self.state["ntp"]

    def do_dev_json_set_dev_ntp(self, ses, s):
        ntp = dict(self.state["ntp"])
        merge(ntp, json.loads(s))
        if ntp["enable"] and not ntp["ip"] or not 0 <= ntp["port"] <= 65535:
            return -1,
        self.state["ntp"] = ntp

    def do_operator_privilege_user(self, ses, chn, s):
        req = json.loads(s)
        kind, given = req.get("type"), (req.get("user_list") or [None])[0]
        public = lambda u: dict(u, password="")
        if kind == 7:                         # every user may read its own entry
            return {"user_list": [public(self.find_user(ses.user))]}
        if "9400000002" not in [p["privilege"] for p in self.find_user(ses.user)["privilege_list"]]:
            return -3,                        # the rest needs the privilege-management right
        if kind == 4:                         # with passwords: the app's settings export re-adds these users
            return {"type": 4, "camera_id": 0, "ptz_id": 0,
                    "user_list": [dict(u) for u in self.state["users"] if u["group_name"] != "SuperAdmin"]}
        if not isinstance(given, dict) or not given.get("user_name"):
            return -1,
        name, users = given["user_name"], self.state["users"]
        old = self.find_user(name)
        new = {"user_name": name, "password": "", "group_name": "", "lock_flag": 0, "lock_time": 0, "multi_login_flag": 0, "desc": ""}
        merge(new, given)
        new["privilege_list"] = [{"privilege": str(p.get("privilege", "")), "description": str(p.get("description", "")),
                                  "has_dev_flag": int(p.get("has_dev_flag", 0)), "all_dev_flag": int(p.get("all_dev_flag", 0)),
                                  "dev_list": [int(d) for d in p.get("dev_list") or []]} for p in given.get("privilege_list") or []]
        if kind == 1:
            if old or not new["password"] or new["group_name"] not in GROUPS:
                return -1,
            users.append(new)
        elif kind == 2:
            if not old or name == ses.user or old["group_name"] == "SuperAdmin":
                return -1,
            users.remove(old)
            for other in self.sessions:
                if other.user == name:
                    self.drop(other)
        elif kind == 3:
            if not old:
                return -1,
            if old["group_name"] == "SuperAdmin":   # the built-in administrator keeps its group and rights
                new.update(group_name="SuperAdmin", privilege_list=old["privilege_list"])
            elif new["group_name"] not in GROUPS:
                return -1,
            new["password"] = new["password"] or old["password"]
            old.update(new)
        else:
            return -1,
        self.event("user %s %s" % (name, {1: "added", 2: "deleted", 3: "modified"}[kind]))

    def do_get_osd_param(self, ses, chn):
        return self.state["osd"]

    def do_set_osd_param(self, ses, chn, s):
        osd = json.loads(s)["OSDUserParam"]
        if not isinstance(osd.get("CanvasProperList"), list) or not isinstance(osd.get("OSDGlobalParam"), dict):
            return -1,
        self.state["osd"] = {"OSDUserParam": osd}

    def do_dev_get_video_system(self, ses):
        return self.state["cvbs"]

    def do_dev_set_video_system(self, ses, s):
        # like the network settings, the video system is switched by the reboot the app requests next
        cvbs = dict(self.state["cvbs"])
        merge(cvbs, json.loads(s))
        if cvbs["VideoSystemId"] not in (0, 1):
            return -1,
        self.state["cvbs"] = cvbs

    def do_dev_get_port_mapping(self, ses):
        return self.state["port_mapping"]

    def do_dev_set_port_mapping(self, ses, s):
        req = json.loads(s)
        items = [{"portName": str(i.get("portName", "")), "outPort": int(i.get("outPort", 0)), "outPortIP": str(i.get("outPortIP", "")),
                  "workingFlag": flag(i.get("workingFlag")), "enable": flag(i.get("enable"))} for i in req.get("portMappingList") or []]
        if any(not 0 < i["outPort"] <= 65535 for i in items) or int(req.get("mapMode", 1)) not in (1, 2):
            return -1,
        self.state["port_mapping"] = {"enableFlag": flag(req.get("enableFlag")), "mapMode": int(req.get("mapMode", 1)), "portMappingList": items}

    def do_get_ip_filter_param(self, ses):
        return self.state["ip_filter"]

    def do_set_ip_filter_param(self, ses, s):
        req = json.loads(s)
        lists = {k: [{"begin": str(i.get("begin", "")), "end": str(i.get("end", "")), "des": str(i.get("des", ""))}
                     for i in req.get(k) or []] for k in ("black_list", "white_list")}
        if not all(valid_ip(i["begin"]) and valid_ip(i["end"]) for l in lists.values() for i in l):
            return -1,
        self.state["ip_filter"] = dict(enable=bool(flag(req.get("enable"))), mode=int(req.get("mode", 0)), **lists)

    def do_dev_get_ddns(self, ses, chn):
        return self.state["ddns"]

    def do_dev_set_ddns(self, ses, s):
        ddns = dict(self.state["ddns"])
        merge(ddns, json.loads(s))
        if ddns["provider"] not in [p["provider_id"] for p in self.state["ddns_provider"]["provider_list"]]:
            return -1,
        self.state["ddns"] = ddns

    def do_dev_get_ddns_provider(self, ses, chn):
        return self.state["ddns_provider"]

    def do_get_device_log(self, ses, s):
        json.loads(s)
        return {"count": len(self.events), "log_list": self.events}

    def do_dev_reboot(self, ses, chn):
        return 0, None, lambda: self.reboot("reboot requested by %s" % ses.user)

    def do_dev_reset(self, ses, chn, kind):
        seed, keep = self.load_seed(), self.state["network"]
        if kind == 1:
            seed["network"] = keep
        self.state = seed
        self.saved_sensor = seed["sensor"]["param"]
        return 0, None, lambda: self.reboot("factory reset%s" % (" keeping the IP settings" if kind == 1 else ""))

    def do_update_ipc(self, ses, name, data):
        image = base64.b64decode(data, validate=True)
        if not image:
            return -1,
        self.firmware.append({"name": name, "size": len(image), "sha256": hashlib.sha256(image).hexdigest(),
                              "time": self.now().strftime("%Y-%m-%d %H:%M:%S")})
        self.event("firmware %s installed (%d bytes)" % (name, len(image)))
        return 0, None, lambda: self.reboot("firmware update", REBOOT_SECONDS + 2)


def main():
    global camera
    ap = argparse.ArgumentParser(description="Camera stand-in")
    ap.add_argument("--state-dir", help="folder holding the factory.json seed (default: beside camera.py)")
    a = ap.parse_args()
    seed = os.path.join(a.state_dir or HERE, "factory.json")
    if not os.path.exists(seed):
        seed = os.path.join(HERE, "factory.json")
    camera = Camera(seed)
    camera.boot()
    sys.path.insert(0, HERE)
    sys.dont_write_bytecode = True         # keep the source folder clean
    for name in ("http_cgi", "rtsp"):
        try:
            m = importlib.import_module(name)
        except ModuleNotFoundError as e:
            if e.name == name:
                continue
            raise
        camera.modules.append(m)
        try:
            m.start(camera)
        except Exception:
            log("%s.start failed:\n%s" % (name, traceback.format_exc()))
    log("ready (seed %s)" % seed)
    try:
        threading.Event().wait()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
