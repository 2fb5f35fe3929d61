#!/usr/bin/env bash
# Installs what this machine lacks, builds everything and runs all the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo

need=""
for p in mono-complete xvfb xauth socat gcc; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    $SUDO apt-get update
    $SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

gcc -shared -fPIC -o stubs/ptyfix.so stubs/ptyfix.c -ldl
dotnet build tests/Tests.csproj

runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a env LD_PRELOAD="$PWD/stubs/ptyfix.so" \
    http_proxy=http://127.0.0.1:18080 no_proxy=127.0.0.1,localhost \
    mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow
