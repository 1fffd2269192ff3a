#!/bin/bash
# Stand-in helper: builds the ioctl shim (once) and makes a linked pty pair A <-> B with socat.
# The program opens A (point GALVIREN_COMn or the port path at it, run it with LD_PRELOAD=<dir>/ioctl-shim.so);
# a device stand-in opens B.   Usage: stubs/pty/pty-pair.sh /tmp/ttyA /tmp/ttyB &
D="$(cd "$(dirname "$0")" && pwd)"
[ -f "$D/ioctl-shim.so" ] || gcc -shared -fPIC -o "$D/ioctl-shim.so" "$D/ioctl-shim.c" -ldl
exec socat pty,raw,echo=0,link="$1" pty,raw,echo=0,link="$2"
