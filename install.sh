#!/bin/bash
# Installs from Debian what the build, the start and the tests need and this machine lacks:
# Mono (mono-complete, with Mono.Data.Sqlite), Xvfb and the sqlite3 shell. The dotnet SDK builds.
set -e
missing=""
[ -f /usr/lib/mono/4.5/Mono.Data.Sqlite.dll ] && command -v mono >/dev/null || missing="$missing mono-complete"
command -v xvfb-run >/dev/null || missing="$missing xvfb"
command -v sqlite3 >/dev/null || missing="$missing sqlite3"
if [ -n "$missing" ]; then
  sudo=""
  [ "$(id -u)" = 0 ] || sudo=sudo
  $sudo apt-get update
  $sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
