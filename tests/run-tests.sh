#!/usr/bin/env bash
# Builds everything and runs all tests (Gtk and Avalonia tests need a display: Xvfb).
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build ApoIdent.sln -nologo -v q || exit 1
log=$(mktemp)
xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test ApoIdent.sln --no-build -nologo -v q 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
passed=$(grep -oE 'Passed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
rm -f "$log"
echo "$passed passed, $failed failed"
exit $status
