#!/usr/bin/env bash
# Installs what is missing, builds, starts the WeChat stand-in, runs the tests under Mono and stops
# the stand-in. Exits with the tests' status.
set -u
cd "$(dirname "$0")"
sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
if ! dpkg -s mono-devel libgdiplus >/dev/null 2>&1; then
  $sudo apt-get update && DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y mono-devel libgdiplus || exit 1
fi
export MONO_IOMAP=all
. stubs/env.sh
dotnet build tests/Tests.csproj || exit 1
bash stubs/start.sh || exit 1
dotnet test tests/Tests.csproj --no-build
status=$?
bash stubs/stop.sh
exit $status
