#!/bin/bash
# Run at every launch: stops an adb server left running, so adb starts afresh when a phone is plugged in.
"$(dirname "$0")/adb" kill-server >/dev/null 2>&1
exit 0
