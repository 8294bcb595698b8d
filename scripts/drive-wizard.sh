#!/usr/bin/env bash
# Runs a command that opens DeviceFirmwareUpdater's wizard. On $DISPLAY it just runs it, for you to
# click through. With no display it runs it on Xvfb and presses the buttons with xdotool: Next
# through welcome, firmware and SDI warning pages, then Finish once the update has reached the last
# page, whose screenshot is kept in SCREENSHOT.
# usage: drive-wizard.sh SCREENSHOT COMMAND...
shot=$1; shift
if [ -z "${DISPLAY:-}" ]; then
  DRIVE_WIZARD=1 xvfb-run -a -s "-screen 0 800x600x24" "$0" "$shot" "$@"
  status=$?
  echo "last page: $shot"
  exit $status
fi
[ -n "${DRIVE_WIZARD:-}" ] || exec "$@"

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
