#!/usr/bin/env bash
# Runs a command that opens DeviceFirmwareUpdater's wizard on a display nobody watches (Xvfb) and
# presses its buttons with xdotool: Next through welcome, firmware and SDI warning pages, then
# Finish once the update has reached the last page, whose screenshot is kept in $1.
# usage: drive-wizard.sh SCREENSHOT COMMAND...
shot=$1; shift
"$@" & app=$!
press() {
  w=$(xdotool search --name DeviceFirmwareUpdater 2>/dev/null | head -1)
  [ -n "$w" ] && xdotool mousemove --window "$w" "$1" 221 click 1
  sleep 2
}
until xdotool search --name DeviceFirmwareUpdater >/dev/null 2>&1 || ! kill -0 $app 2>/dev/null; do sleep 1; done
sleep 2
for i in 1 2 3; do press 120; done
while kill -0 $app 2>/dev/null; do
  import -window root "$shot.tmp.png" 2>/dev/null && mv "$shot.tmp.png" "$shot"
  press 200
done
wait $app
