#!/usr/bin/env bash
# Installs what is missing, builds the example, starts the WeChat stand-in, runs the example under
# Mono and stops the stand-in.
set -u
cd "$(dirname "$0")"
. ./prepare.sh
dotnet build example/Example.csproj || exit 1
bash stubs/start.sh || exit 1
mono example/bin/Debug/net48/Example.exe
status=$?
bash stubs/stop.sh
exit $status
