#!/bin/sh
# Stand-in build for the camera's native SDK: compiles sdk.c and installs it as the file literally
# named '.\lib\sdk.dll' (backslashes in the name: how .NET on Linux resolves @".\lib\sdk.dll")
# into every output folder given as an argument.
set -e
src="$(cd "$(dirname "$0")" && pwd)/sdk.c"
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
gcc -shared -fPIC -O2 -Wall -o "$tmp/sdk.so" "$src" -lpthread
for d in "$@"; do
  mkdir -p "$d"
  cp "$tmp/sdk.so" "$d/.\\lib\\sdk.dll.tmp" && mv "$d/.\\lib\\sdk.dll.tmp" "$d/.\\lib\\sdk.dll"
done
