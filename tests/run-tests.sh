#!/usr/bin/env bash
# Builds everything and runs all tests (Gtk and Avalonia tests need a display: Xvfb).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build ApoIdent.sln -nologo -v q
xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test ApoIdent.sln --no-build -nologo -v q
