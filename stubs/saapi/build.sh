#!/bin/bash
# Builds the saapi stand-in (saapi.c, and archive.c when present) as OUTDIR/libsaapi.dll.so,
# where the .NET runtime finds it for DllImport("saapi.dll"). Called by Directory.Build.targets.
set -e
if [ -z "$1" ]; then echo "usage: $0 OUTDIR" >&2; exit 2; fi
here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
mkdir -p "$1"
gcc -shared -fPIC -O1 -Wall -fvisibility=hidden -o "$1/libsaapi.dll.so" "$here"/*.c -larchive
