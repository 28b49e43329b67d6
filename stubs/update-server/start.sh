#!/bin/sh
# Stand-in setup for the vendor's download server (see server.py): as root, makes a self-signed
# certificate for downloads.example, trusts it system-wide (update-ca-certificates; .NET on Linux
# reads /etc/ssl/certs), points downloads.example at 127.0.0.1 in /etc/hosts, then runs server.py.
# Usage: start.sh [--background] [--version X.Y.Z] [--no-header]
# State (key, cert, log, pid) lives in $UPDATE_SERVER_STATE (default /tmp/update-server).
set -e
HOST=downloads.example
DIR=$(cd "$(dirname "$0")" && pwd)
STATE=${UPDATE_SERVER_STATE:-/tmp/update-server}
BG=0
if [ "$1" = "--background" ]; then BG=1; shift; fi
mkdir -p "$STATE"
CRT=/usr/local/share/ca-certificates/$HOST.crt
if [ ! -s "$STATE/server.crt" ] || [ ! -s "$STATE/server.key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=$HOST" \
    -addext "subjectAltName=DNS:$HOST" -keyout "$STATE/server.key" -out "$STATE/server.crt" 2>/dev/null
fi
if ! cmp -s "$STATE/server.crt" "$CRT"; then
  cp "$STATE/server.crt" "$CRT"
  update-ca-certificates >/dev/null 2>&1
fi
[ -z "$(tail -c1 /etc/hosts)" ] || echo >>/etc/hosts
grep -q "[[:space:]]$HOST\$" /etc/hosts || echo "127.0.0.1 $HOST" >> /etc/hosts
if [ -f "$STATE/pid" ] && kill -0 "$(cat "$STATE/pid")" 2>/dev/null; then
  kill "$(cat "$STATE/pid")"; sleep 0.5
fi
set -- --cert "$STATE/server.crt" --key "$STATE/server.key" "$@"
if [ $BG = 1 ]; then
  /usr/bin/python3 "$DIR/server.py" "$@" >"$STATE/log" 2>&1 &
  echo $! >"$STATE/pid"
  sleep 1
  kill -0 "$(cat "$STATE/pid")" 2>/dev/null || { cat "$STATE/log"; exit 1; }
  cat "$STATE/log"
else
  echo $$ >"$STATE/pid"
  exec /usr/bin/python3 "$DIR/server.py" "$@"
fi
