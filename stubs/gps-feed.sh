#!/bin/sh
# Stand-in for a GPS receiver on the far side of a serial pty (socat SYSTEM): sends stubs/sample.nmea
# once a second, until the pty is gone, and appends what it is sent to the file $1.
while cat "$(dirname "$0")/sample.nmea" 2>/dev/null; do
	sleep 1
done &
cat >> "$1"
