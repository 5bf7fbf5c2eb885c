#!/bin/bash
# Runs crs.exe ARGS under Mono: setup (quietly), build if needed, then run; passes its exit code through.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
log=$(mktemp)
bash scripts/setup.sh >"$log" 2>&1 || { cat "$log" >&2; rm -f "$log"; exit 1; }
rm -f "$log"
exe=src/bin/Debug/net48/crs.exe
if [ ! -f "$exe" ] || [ -n "$(find src stubs templates -name bin -prune -o -name obj -prune -o -newer "$exe" -type f -print -quit)" ]; then
  dotnet build src/crs.csproj -nologo -v q >&2
fi
exec xvfb-run -a mono "$exe" "$@"
