#!/bin/sh
# Starts PVSDataCollector here: builds it and the PVS SOAP server stand-in, copies the registry
# and system-drive fixtures and the program into a work folder, starts the stand-in, runs the
# program under Mono (under Xvfb when there is no display) and stops the stand-in when it ends.
# Usage: stubs/run.sh [6|7]   6: PVS 6.x fixture (default), 7: PVS 7.x fixture (CDF mode)
# PVS_WORK=<folder> picks the work folder (default: a new temporary one); the zip lands in
# <work>/program beside the program.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
fixture=pvs${1:-6}
work=${PVS_WORK:-$(mktemp -d)}

for project in "$root/src/PVSDataCollector" "$root/stubs/PvsSoapServer"; do
    dotnet build "$project" -nologo -v q -clp:NoSummary >&2
done

mkdir -p "$work/program" "$work/temp"
cp -r "$root/src/PVSDataCollector/bin/Debug/net48/." "$work/program"
# A work folder that already holds fixtures keeps them.
[ -d "$work/registry" ] || cp -r "$root/stubs/registry/$fixture" "$work/registry"
[ -d "$work/systemdrive" ] || cp -r "$root/stubs/systemdrive" "$work/systemdrive"

mono "$root/stubs/PvsSoapServer/bin/Debug/net48/PvsSoapServer.exe" > "$work/soapserver.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
tries=0
until grep -q listening "$work/soapserver.log"; do
    tries=$((tries + 1))
    if [ $tries -gt 60 ] || ! kill -0 $server 2>/dev/null; then
        cat "$work/soapserver.log" >&2
        exit 1
    fi
    sleep 0.5
done

xvfb=""
[ -n "$DISPLAY" ] || xvfb="xvfb-run -a"
# The program opens windows from its worker threads, which Mono's WinForms is not safe for when
# the threads run on several CPUs: it crashes or hangs now and then. So it runs pinned to one CPU,
# the first of those this script may run on.
cpu=$(taskset -pc $$ | sed 's/.*: *//; s/[-,].*//')
cd "$work/program"
MONO_IOMAP=all MONO_REGISTRY_PATH="$work/registry" SystemDrive="$work/systemdrive" temp="$work/temp" \
    $xvfb taskset -c "$cpu" mono PVSDataCollector.exe
echo "Output: $work/program" >&2
