#!/bin/bash
# Starts the host's part on the example's dataset STUDY.SURVEY, under the current display or,
# without one, under Xvfb. The state is kept in STATE_FILE (default build/state.xml).
# usage: ./start.sh [STATE_FILE]
set -e
state="$(realpath -m "${1:-$(dirname "$0")/build/state.xml}")"
cd "$(dirname "$0")"
./install.sh
dotnet build stubs/Host/Host.csproj -nologo -v q
example/make-server.sh build/server
run=(mono stubs/Host/bin/Debug/net48/Host.exe build/server STUDY.SURVEY "$state")
if [ -n "$DISPLAY" ]; then "${run[@]}"; else xvfb-run -a "${run[@]}"; fi
