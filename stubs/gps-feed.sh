#!/bin/sh
# Stand-in for a GPS receiver on the far side of a serial pty (socat SYSTEM): sends stubs/sample.nmea
# once a second and appends what it is sent to the file $1.
cat >> "$1" &
while :; do
	cat "$(dirname "$0")/sample.nmea"
	sleep 1
done
