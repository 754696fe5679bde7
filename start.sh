#!/usr/bin/env bash
# Starts the GPS forwarder on this machine with stand-ins for the Windows Mobile device's hardware:
#   COM2:  the GPS receiver, fed stubs/sample.nmea in a loop; what the program sends it lands in gps-received.txt
#   COM7:  the Bluetooth serial port; its peer is the pty bt-peer (cat bt-peer / echo ... > bt-peer)
#   GPD0:  the GPS Intermediate Driver's port (registry key under registry/), fed like COM2:
# All of them live in the run folder, $GPS_RUN (default ~/gps-run), which is the program's
# working folder. Arguments go to the program (autorun).
set -eu
top=$(cd "$(dirname "$0")" && pwd)
dotnet build "$top/src" -nologo -v q
bin=$top/src/bin/Debug/net48
run=${GPS_RUN:-$HOME/gps-run}
mkdir -p "$run/registry/LocalMachine/system/currentcontrolset/gps intermediate driver/multiplexer"
cd "$run"
printf '<values>\n<value name="DriverInterface" type="string">GPD0:</value>\n</values>\n' \
	> "registry/LocalMachine/system/currentcontrolset/gps intermediate driver/multiplexer/values.xml"
socat pty,link=COM2:,raw,echo=0 EXEC:"$top/stubs/gps-feed.sh gps-received.txt" &
socat pty,link=GPD0:,raw,echo=0 EXEC:"$top/stubs/gps-feed.sh /dev/null" &
socat pty,link=COM7:,raw,echo=0 pty,link=bt-peer,raw,echo=0 &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
# TCP/IP auto-detection resolves the docked PC's name ppp_peer: here it is this machine.
grep -qw ppp_peer /etc/hosts 2>/dev/null || { echo "127.0.0.1 ppp_peer" >> /etc/hosts; } 2>/dev/null \
	|| echo "Add '127.0.0.1 ppp_peer' to /etc/hosts for TCP/IP auto-detection."
sleep 1
export MONO_IOMAP=all MONO_REGISTRY_PATH=$run/registry LD_PRELOAD=$bin/libttyshim.so
# The GID's position, as latitude,longitude,satellites in view,satellites used (ddmm.mmmm: the GID bug).
export GPSAPI_POSITION=${GPSAPI_POSITION:-4807.038,1131.0,9,8}
if [ -n "${DISPLAY:-}" ]; then
	mono "$bin/GPS2BlueA201.exe" "$@"
else
	# A window manager, so that the form is activated (the GID status updates only while it is).
	xvfb-run -a sh -c 'openbox & exec mono "$0" "$@"' "$bin/GPS2BlueA201.exe" "$@"
fi
