#!/usr/bin/env bash
# Starts DeviceFirmwareUpdater here: Mono with MONO_IOMAP=all, the coredll and ttylines stand-ins
# loaded, the datalogger folders made and the firmware of stubs/firmware in \NandFlash\FW. With no
# argument it uses the config.ini beside the exe. With g5, rvt2, sdi or ubicom it makes a socat
# serial link, starts the device stand-in on it, writes config.ini for that device and, at the end,
# shows what the device stand-in received.
# scripts/drive-wizard.sh runs it on $DISPLAY, or on Xvfb pressing the wizard's buttons.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD
bin=$root/UpdaterUI/bin/Debug/net48
export MONO_IOMAP=all LD_LIBRARY_PATH=$root/stubs/coredll LD_PRELOAD=$root/stubs/ttylines/libttylines.so
mkdir -p /Windows /NandFlash/FW "/Hard Disk/F6 Data Logger/FW"
cp stubs/firmware/* /NandFlash/FW/
work=$(mktemp -d /tmp/fwrun.XXXXXX)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT

device=${1:-}
case $device in
  "") ;;
  g5) set -- GOES /dev/ttyUSB90 G5 G5_APP_V1.00.HEX bootloader --id G5 ;;
  rvt2) set -- AirTalk /dev/ttyUSB90 RVT2 RVT2_APP_V2.00.HEX bootloader --id RVT2 --frame 517 ;;
  sdi) set -- SDI "SDI A" SDIAM SDIAM_APP_V1.05.HEX bootloader --sdi --id SDIAM --frame 69 ;;
  ubicom) set -- Ubicom /dev/ttyUSB90 UBICOM UBICOM_APP_V1.0.BIN ubicom ;;
  *) echo "usage: $0 [g5|rvt2|sdi|ubicom]" >&2; exit 2 ;;
esac

if [ -n "$device" ]; then
  kind=$1 port=$2 model=$3 firmware=$4 mode=$5; shift 5
  host=$port
  if [ "$kind" = SDI ]; then host=$work/sdi-a; export COREDLL_UART_0x48_0=$host; fi
  socat pty,raw,echo=0,link="$host" pty,raw,echo=0,link="$work/device" & pids+=($!)
  while [ ! -e "$host" ] || [ ! -e "$work/device" ]; do sleep 0.1; done
  rm -f "/tmp/${firmware%.*}.fwb"
  out=$work/received; [ "$mode" = ubicom ] && mkdir -p "$out"
  mono stubs/DeviceStandIn/bin/Debug/net48/DeviceStandIn.exe "$mode" "$work/device" "$out" "$@" > "$work/device.log" 2>&1 & standin=$!; pids+=($standin)
  printf '[UI]\nShowWelcomePage=True\nRestartDatalogger=True\n\n[Logger]\nDevice=%s\nPort=%s\nModel=%s\nHex Filename=/NandFlash/FW/%s\n' \
    "$kind" "$port" "$model" "$firmware" > "$bin/config.ini"
fi

cd "$bin"
"$root/scripts/drive-wizard.sh" "$work/last-page.png" mono DeviceFirmwareUpdater.exe

if [ -n "$device" ]; then
  wait "$standin" || true
  echo "device stand-in: $(cat "$work/device.log")"
  if [ "$mode" = ubicom ]; then cmp "$out/$firmware" "$root/stubs/firmware/$firmware" && echo "received file equals $firmware"; fi
fi
