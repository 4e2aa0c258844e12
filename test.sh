#!/usr/bin/env bash
# Installs what a clean machine lacks (Debian packages; run as root), builds every part and runs
# all tests under Mono and Xvfb. Ends with a line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
packages="mono-devel libgdiplus xvfb xauth libarpack2 gcc"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $packages || exit 1
fi
dotnet build RelevanceFeedback.slnx || exit 1
nuget=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')
log=$(mktemp)
MONO_IOMAP=all timeout 1800 xvfb-run -a -s "-screen 0 1280x1024x24" \
  mono "$nuget/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" bin/tests/Tests.dll -noshadow | tee "$log"
rc=${PIPESTATUS[0]}
awk '/Total: /{gsub(",","");for(i=1;i<=NF;i++){if($i=="Total:")t+=$(i+1);if($i=="Failed:"||$i=="Errors:")f+=$(i+1)}}
     END{print t-f " passed, " f " failed"}' "$log"
rm -f "$log"
exit $rc
