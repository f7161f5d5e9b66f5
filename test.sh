#!/bin/bash
# Installs what is missing, builds, makes the example's server and runs the tests under Xvfb.
set -e
cd "$(dirname "$0")"
./install.sh
dotnet build tests/ExtendedAttributes.Tests/ExtendedAttributes.Tests.csproj -nologo -v q
example/make-server.sh build/server
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
status=0
# a dialog that no test closes would wait for ever: the run is given 15 minutes
timeout 900 xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/ExtendedAttributes.Tests/bin/Debug/net48/ExtendedAttributes.Tests.dll \
  -xml build/test-results.xml || status=$?
passed=$(grep -o 'passed="[0-9]*"' build/test-results.xml | head -1 | tr -dc 0-9)
failed=$(grep -o 'failed="[0-9]*"' build/test-results.xml | head -1 | tr -dc 0-9)
echo "${passed:-0} passed, ${failed:-0} failed"
exit $status
