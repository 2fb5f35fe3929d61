#!/usr/bin/env bash
# Installs what this machine lacks, builds everything and runs all the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo

need=""
for p in mono-complete xvfb xauth socat gcc postgresql odbc-postgresql unixodbc; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    $SUDO apt-get update
    $SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y $need
fi

# PostgreSQL on port 5432, with the user and database that the database tests use.
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else sudo -u postgres "$@"; fi; }
pg_isready -q -h 127.0.0.1 || $SUDO service postgresql start
for i in $(seq 30); do pg_isready -q -h 127.0.0.1 && break; sleep 1; done
[ "$(as_postgres psql -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'norrinia'")" = 1 ] \
    || as_postgres psql -c "CREATE USER norrinia PASSWORD 'norrinia'"
[ "$(as_postgres psql -tAc "SELECT 1 FROM pg_database WHERE datname = 'norrinia'")" = 1 ] \
    || as_postgres createdb -O norrinia norrinia

gcc -shared -fPIC -o stubs/ptyfix.so stubs/ptyfix.c -ldl
dotnet build tests/Tests.csproj

runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
run_tests() {
    xvfb-run -a env LD_PRELOAD="$PWD/stubs/ptyfix.so" \
        http_proxy=http://127.0.0.1:18080 no_proxy=127.0.0.1,localhost \
        mono "$runner" tests/bin/Debug/net48/Tests.dll -noshadow 2>&1 | tee tests/bin/run.log
}
# On a busy machine Mono's Windows Forms at times fails to open the display (seen when garbage
# collection on another thread interrupts the handshake); the runner stops at once, and only
# then are the tests run once more.
if ! run_tests; then
    grep -q "Could not open display" tests/bin/run.log || exit 1
    run_tests
fi
