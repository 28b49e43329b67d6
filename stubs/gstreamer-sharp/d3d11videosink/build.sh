#!/bin/sh
# Builds the d3d11videosink stand-in plugin (X11 drawing under the Direct3D 11 sink's name).
# Usage: build.sh [output dir]; point GST_PLUGIN_PATH at that dir plus the system plugin dir.
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/../plugins}
so="$out/libgstd3d11videosink.so"
# Left alone when up to date, and replaced atomically: running programs scan this folder, and a
# half-written file would be blacklisted in their shared plugin registry.
[ "$so" -nt "$here/d3d11videosink.c" ] && exit 0
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -o "$so.$$" "$here/d3d11videosink.c" \
  $(pkg-config --cflags --libs gstreamer-1.0 gstreamer-video-1.0)
mv -f "$so.$$" "$so"
