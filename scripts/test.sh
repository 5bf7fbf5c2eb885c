#!/bin/bash
# Setup, build, and run the tests under Mono with a virtual X display.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
bash scripts/setup.sh
dotnet build crs.sln
log=$(mktemp)
trap 'rm -f "$log"' EXIT
status=0
xvfb-run -a dotnet test crs.sln --no-build 2>&1 | tee "$log" || status=$?
echo "== test counts"
grep -E '(Passed|Failed)!|Total tests' "$log" || true
exit $status
