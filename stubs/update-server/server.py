#!/usr/bin/python3
# Stand-in for the vendor's download server that hosts the app installer: answers HEAD/GET on the
# installer path over HTTPS with the object-metadata header x-goog-meta-version that
# Services/UpdateCheckService.cs reads. Started by start.sh (which makes and trusts the certificate).
import argparse, http.server, ssl

PATH = "/software/camera-app/camera-app-setup-latest.exe"

ap = argparse.ArgumentParser()
ap.add_argument("--version", default="1.0.0", help="version to advertise in x-goog-meta-version")
ap.add_argument("--no-header", action="store_true", help="omit x-goog-meta-version")
ap.add_argument("--host", default="127.0.0.1")
ap.add_argument("--port", type=int, default=443)
ap.add_argument("--cert", required=True)
ap.add_argument("--key", required=True)
args = ap.parse_args()


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def reply(self, send_body):
        if self.path.split("?")[0] != PATH:
            body = b"Not found\n"
            self.send_response(404)
        else:
            body = ("camera-app installer %s\n" % args.version).encode()
            self.send_response(200)
            self.send_header("Content-Type", "application/octet-stream")
            if not args.no_header:
                self.send_header("x-goog-meta-version", args.version)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if send_body:
            self.wfile.write(body)

    def do_HEAD(self):
        self.reply(False)

    def do_GET(self):
        self.reply(True)


ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
ctx.load_cert_chain(args.cert, args.key)
srv = http.server.ThreadingHTTPServer((args.host, args.port), Handler)
srv.socket = ctx.wrap_socket(srv.socket, server_side=True)
print("update server on https://%s:%d%s version=%s header=%s" % (args.host, args.port, PATH, args.version, not args.no_header), flush=True)
srv.serve_forever()
