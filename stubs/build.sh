#!/usr/bin/env bash
# Builds the host stand-ins into stubs/lib, under the names that Mono looks up for UOPT's
# DllImports, and the message sender stubs/lib/uopt-send.
set -e
cd "$(dirname "$0")"
mkdir -p lib
gcc -shared -fPIC -O2 -Wall -o lib/libKoralCommonDll.so drive.c kernel32.c winmm.c wtsapi32.c -lpthread
for name in kernel32 winmm WtsApi32; do ln -sf libKoralCommonDll.so "lib/lib$name.so"; done
gcc -shared -fPIC -O2 -Wall -o lib/libuser32.so user32.c -lX11
ln -sf libuser32.so lib/libUser32.Dll.so
gcc -O2 -Wall -o lib/uopt-send send.c user32.c -lX11
