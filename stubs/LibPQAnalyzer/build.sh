#!/bin/sh
# Builds the LibPQAnalyzer.dll stand-in into bin/ at the repository root, where Mono finds it
# beside LibTestCalc.dll as libLibPQAnalyzer.so.
set -e
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/../../bin"
gcc -shared -fPIC -O2 -Wall -o "$here/../../bin/libLibPQAnalyzer.so" "$here/LibPQAnalyzer.c" -lm
