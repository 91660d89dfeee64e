#!/usr/bin/env bash
# Stops the WeChat stand-in that start.sh started, by the pid it recorded.
run="$(cd "$(dirname "$0")" && pwd)/run"
sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
if [ -f "$run/server.pid" ]; then
  $sudo kill "$(cat "$run/server.pid")" 2>/dev/null
  rm -f "$run/server.pid"
fi
exit 0
