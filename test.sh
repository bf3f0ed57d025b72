#!/usr/bin/env bash
# Builds everything and runs all tests. Graphics and sound need a display: run under Xvfb, with OpenAL's null driver.
set -euo pipefail
cd "$(dirname "$0")"
export ALSOFT_DRIVERS=null
if [ -z "${DISPLAY:-}" ]; then
    exec xvfb-run -a -s "-screen 0 1280x720x24" dotnet test Dungeon.sln "$@"
fi
exec dotnet test Dungeon.sln "$@"
