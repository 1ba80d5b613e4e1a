#!/usr/bin/env bash
# Builds everything and runs all tests (Gtk and Avalonia tests need a display: Xvfb). ApoIdent's
# own tests start the app and close its window, so they run afterwards on a display of their own.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build ApoIdent.sln -nologo -v q || exit 1
log=$(mktemp)
xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test ApoIdent.sln --no-build -nologo -v q --filter "FullyQualifiedName!~ApoIdent.Tests." 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test tests/ApoIdent.Tests --no-build -nologo -v q 2>&1 | tee -a "$log"
[ "${PIPESTATUS[0]}" -eq 0 ] || status=1
passed=$(grep -oE 'Passed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE 'Failed: +[0-9]+' "$log" | awk '{s+=$2} END {print s+0}')
rm -f "$log"
echo "$passed passed, $failed failed"
exit $status
