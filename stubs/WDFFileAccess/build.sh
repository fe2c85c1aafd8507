#!/bin/sh
# Builds the WDF access library stand-in into the given folder (bin/ at the repository root by default).
set -e
here=$(cd "$(dirname "$0")" && pwd)
out=${1:-$here/../../bin}
mkdir -p "$out"
gcc -shared -fPIC -O2 -Wall -o "$out/libWDFFileAccess.so" "$here/WDFFileAccess.c"
