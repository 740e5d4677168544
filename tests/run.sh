#!/usr/bin/env bash
# Builds UOPT, the host stand-ins and the tests, then runs the tests under Mono with their own
# registry and stand-in drive, on $DISPLAY or on an Xvfb started here.
set -e
here=$(cd "$(dirname "$0")" && pwd)
"$here/../stubs/build.sh"
dotnet build -c Release -v q "$here/UOPT.Tests.csproj"
work=$(mktemp -d)
export MONO_REGISTRY_PATH="$work/registry" UOPT_DRIVE_FILE="$work/drive"
export LD_LIBRARY_PATH="$here/../stubs/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" PATH="$here/../stubs/lib:$PATH"
python3 "$here/../stubs/setup.py"
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:99
    xdpyinfo >/dev/null 2>&1 || { Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 & sleep 1; }
fi
packages=${NUGET_PACKAGES:-$HOME/.nuget/packages}
set +e
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    "$here/bin/Release/net48/UOPT.Tests.dll" "$@" | tee "$work/out"
status=${PIPESTATUS[0]}
awk -F'[:,]' '/Total:/ { print "tests: " $2 - $4 - $6 - $8 " passed, " $4 + $6 " failed" }' "$work/out"
exit $status
