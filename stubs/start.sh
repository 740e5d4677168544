#!/usr/bin/env bash
# Starts UOPT here with the host stand-ins: builds the program and the stand-ins, writes the
# stand-in machine's registry, starts Xvfb on :99 when there is no display, then runs
# `mono UOPT.exe` with the given switch (/OFF, /ON or /HaltAll).
set -e
here=$(cd "$(dirname "$0")" && pwd)
dotnet build -c Release -v q "$here/../src/UOPT.csproj" >&2
"$here/build.sh"
python3 "$here/setup.py"
export LD_LIBRARY_PATH="$here/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:99
    xdpyinfo >/dev/null 2>&1 || { Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 & sleep 1; }
fi
exec mono "$here/../src/bin/Release/net48/UOPT.exe" "$@"
