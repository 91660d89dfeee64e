#!/usr/bin/env bash
# Installs what is missing, builds, starts the WeChat stand-in, runs the tests under Mono and stops
# the stand-in. Exits with the tests' status.
set -u
cd "$(dirname "$0")"
. ./prepare.sh
dotnet build tests/Tests.csproj || exit 1
bash stubs/start.sh || exit 1
dotnet test tests/Tests.csproj --no-build
status=$?
bash stubs/stop.sh
exit $status
