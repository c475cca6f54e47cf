#!/usr/bin/env bash
# Builds the stand-ins for the mousika native libraries (written for this project; see the
# .c files) into OUTDIR under the file names the .NET runtime probes on Linux for
#   "mousikadoctotext.dll"          -> mousikadoctotext.dll.so
#   "Tools\mousika\QmUniOCR.dll"    -> a file literally named 'Tools\mousika\QmUniOCR.dll.so'
#   "Tools\mousika\isgpuavail.dll"  -> a file literally named 'Tools\mousika\isgpuavail.dll.so'
# (on Linux the backslash is no path separator). Usage: build.sh OUTDIR
set -e
[ $# -eq 1 ] || { echo "usage: $0 OUTDIR" >&2; exit 2; }
src="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
out="$1"
mkdir -p "$out"
if pkg-config --exists libarchive tesseract lept 2>/dev/null; then
    arch_cflags=$(pkg-config --cflags libarchive); arch_libs=$(pkg-config --libs libarchive)
    ocr_cflags=$(pkg-config --cflags tesseract lept); ocr_libs=$(pkg-config --libs tesseract lept)
else
    arch_cflags=; arch_libs=-larchive
    ocr_cflags=; ocr_libs="-ltesseract -lleptonica"
fi
cc="${CC:-gcc}"
flags="-shared -fPIC -O2 -std=c11 -Wall"
$cc $flags $arch_cflags -o "$out/mousikadoctotext.dll.so" "$src/doctotext.c" $arch_libs
$cc $flags $ocr_cflags -o "$out/Tools\\mousika\\QmUniOCR.dll.so" "$src/qmuniocr.c" $ocr_libs -lpthread
$cc $flags -o "$out/Tools\\mousika\\isgpuavail.dll.so" "$src/isgpuavail.c"
