#!/bin/bash
# Builds every project; `./build.sh test` also runs the tests under Mono (Xvfb for the windows).
set -e
cd "$(dirname "$0")"
dotnet build Galviren.sln -c Release -nologo
[ "$1" = "test" ] || exit 0
export MONO_IOMAP=all
# serial devices are tested on ptys: Mono's SerialPort needs the ioctl shim for that
[ -f stubs/pty/ioctl-shim.so ] || gcc -shared -fPIC -o stubs/pty/ioctl-shim.so stubs/pty/ioctl-shim.c -ldl
export LD_PRELOAD=$PWD/stubs/pty/ioctl-shim.so
RUNNER=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
if [ -z "$DISPLAY" ] && command -v xvfb-run >/dev/null; then XVFB="xvfb-run -a"; fi
set +e
# into a file, not a pipe: a pty helper left behind by a crashed run would hold a pipe open;
# a time limit, as Mono's crash reporter can hang after a native crash
$XVFB timeout -s KILL 1200 mono "$RUNNER" tests/bin/Release/net48/Tests.dll -parallel none > /tmp/test-output.txt 2>&1
rc=$?
cat /tmp/test-output.txt
grep -E "Total: [0-9]+" /tmp/test-output.txt | tail -1 | sed -E 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+).*/\1 \2 \3/' | awk '{print $1-$3-$2 " passed, " $3+$2 " failed"}'
exit $rc
