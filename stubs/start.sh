#!/bin/bash
# Start command of the configurator against the panel stand-in (stand-in for the panel device,
# not the real panel). Usage: stubs/start.sh [DATAFILE] [SAVEFILE]
#   DATAFILE defaults to stubs/panel.txt, SAVEFILE (where the stand-in saves every change)
#   to stubs/panel-saved.txt. Start again from the saved state with: stubs/start.sh stubs/panel-saved.txt
# A socat pty pair joins /dev/ttyUSB_PANEL (the configurator's side) and /tmp/panel_pty (the stand-in's).
set -e

ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
DATA="$(realpath -m "${1:-$ROOT/stubs/panel.txt}")"
SAVE="$(realpath -m "${2:-$ROOT/stubs/panel-saved.txt}")"
PC_DEV=/dev/ttyUSB_PANEL
PANEL_DEV=/tmp/panel_pty
LIB="$ROOT/stubs/libptyioctl.so"
PU="$ROOT/PU/bin/Debug/net48/PU.exe"
STANDIN="$ROOT/stubs/PanelStandIn/bin/Debug/net48/PanelStandIn.exe"
cd "$ROOT"

[ -f "$LIB" ] || gcc -shared -fPIC -O2 -o "$LIB" stubs/ptyioctl.c -ldl
[ -f "$PU" ] || dotnet build PU/PU.csproj
[ -f "$STANDIN" ] || dotnet build stubs/PanelStandIn/PanelStandIn.csproj

SOCAT_PID=
STANDIN_PID=
PU_PID=
cleanup() {
    [ -n "$PU_PID" ] && kill "$PU_PID" 2>/dev/null
    [ -n "$STANDIN_PID" ] && kill "$STANDIN_PID" 2>/dev/null
    [ -n "$SOCAT_PID" ] && kill "$SOCAT_PID" 2>/dev/null
    wait 2>/dev/null
}
trap cleanup EXIT
trap 'exit 130' INT TERM

# Stale links of an earlier run would keep socat from making its own.
[ -L "$PC_DEV" ] && rm -f "$PC_DEV"
[ -L "$PANEL_DEV" ] && rm -f "$PANEL_DEV"
socat pty,raw,echo=0,link="$PC_DEV" pty,raw,echo=0,link="$PANEL_DEV" &
SOCAT_PID=$!
for i in $(seq 50); do
    [ -e "$PC_DEV" ] && [ -e "$PANEL_DEV" ] && break
    sleep 0.1
done
if ! [ -e "$PC_DEV" ] || ! [ -e "$PANEL_DEV" ]; then
    echo "start.sh: socat did not make $PC_DEV and $PANEL_DEV" >&2
    exit 1
fi

mono "$STANDIN" "$DATA" "$PANEL_DEV" "$SAVE" &
STANDIN_PID=$!
sleep 1
kill -0 "$STANDIN_PID" 2>/dev/null || { echo "start.sh: the panel stand-in did not start" >&2; exit 1; }

# The configurator runs in the background and the script waits for it, so that a SIGTERM/Ctrl-C
# of this script is handled at once (the trap then ends the configurator, the stand-in and socat).
set +e
MONO_IOMAP=all LD_PRELOAD="$LIB" mono "$PU" &
PU_PID=$!
wait "$PU_PID"
RC=$?
PU_PID=
exit $RC
