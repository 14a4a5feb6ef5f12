#!/bin/sh
# Starts the loader against the stand-in device (stubs/IxdezoDevice), both on 127.0.0.1 in a network
# namespace of their own, so that no packet leaves the machine. Needs root, and the loader and the
# stand-in built (dotnet build tests/MelraLor.Tests builds both).
#   DEVICE_OPTIONS="-out DIR" stubs/start.sh -s -f FW.cbz
# The script's options go to the loader; DEVICE_OPTIONS to the stand-in. Exits with the loader's code.
if [ -z "$IXDEZO_START_IN_NAMESPACE" ]; then
    IXDEZO_START_IN_NAMESPACE=1 exec unshare -n "$0" "$@"
fi
stubs=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$stubs")
ip link set lo up
config=${CONFIGURATION:-Debug}
mono "$stubs/IxdezoDevice/bin/$config/net48/IxdezoDevice.exe" $DEVICE_OPTIONS &
device=$!
loader="$root/src/MelraLor/bin/$config/net48/MelraLor.exe"
export PATH="$stubs:$PATH"
if [ -n "$DISPLAY" ]; then
    mono "$loader" -h 127.0.0.1 -e 127.0.0.1 "$@"
else
    xvfb-run -a mono "$loader" -h 127.0.0.1 -e 127.0.0.1 "$@"
fi
code=$?
kill $device 2>/dev/null
wait $device 2>/dev/null
exit $code
