# Sourced by test.sh and example.sh: installs Mono from Debian's packages when it is missing, and
# sets the environment that the stand-in, the tests and the example share.
sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
if ! dpkg -s mono-devel libgdiplus >/dev/null 2>&1; then
  $sudo apt-get update && DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y mono-devel libgdiplus || exit 1
fi
export MONO_IOMAP=all
. stubs/env.sh
