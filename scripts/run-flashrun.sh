#!/usr/bin/env bash
# Starts FlashRun here as the datalogger runs it from its media: a media folder holding FlashRun.exe
# beside a DeviceFirmwareUpdater folder (the built updater, with FW holding the firmware of
# stubs/firmware), the AutoRun stand-in at \NandFlash\AutoRun.exe, and FlashRun.exe run under Mono
# with MONO_IOMAP=all. FlashRun installs the updater and firmware, runs the updater (with no device
# attached its update ends in "Device not detected"), cleans up and restarts AutoRun, whose record
# is shown at the end. scripts/drive-wizard.sh runs it on $DISPLAY, or on Xvfb pressing the
# wizard's buttons.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD
export MONO_IOMAP=all LD_LIBRARY_PATH=$root/stubs/coredll LD_PRELOAD=$root/stubs/ttylines/libttylines.so
mkdir -p /Windows /NandFlash "/Hard Disk/F6 Data Logger/FW"
media=$(mktemp -d /tmp/fwmedia.XXXXXX)
cp FlashRun/bin/Debug/net48/FlashRun.exe "$media/"
cp -r UpdaterUI/bin/Debug/net48 "$media/DeviceFirmwareUpdater"
cp UpdaterUI/config.ini "$media/DeviceFirmwareUpdater/"
mkdir -p "$media/DeviceFirmwareUpdater/FW"
cp stubs/firmware/* "$media/DeviceFirmwareUpdater/FW/"
cp stubs/AutoRun/bin/Debug/net48/AutoRun.exe /NandFlash/AutoRun.exe
rm -f /tmp/AutoRun.log

cd "$media"

"$root/scripts/drive-wizard.sh" "$media/last-page.png" mono FlashRun.exe
for i in $(seq 20); do [ -s /tmp/AutoRun.log ] && break; sleep 0.5; done
echo "firmware installed: $(ls /NandFlash/FW | tr '\n' ' ')"
echo "updater folder removed: $([ -d "/Program Files/DeviceFirmwareUpdater" ] && echo no || echo yes)"
echo "AutoRun stand-in: $(cat /tmp/AutoRun.log)"
