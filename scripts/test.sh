#!/usr/bin/env bash
# Builds the application and the tests, makes a fresh database, starts the host on
# 127.0.0.1:${PORT:-8089}, runs the tests and stops what it started. Last line: "N passed, N failed".
set -uo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
export PORT=${PORT:-8089} FASTCGI_PORT=${FASTCGI_PORT:-9089}
export DRAVAVIO_URL="http://127.0.0.1:$PORT/"
dotnet build "$ROOT/tests/dravavio.Tests/dravavio.Tests.csproj" -nologo -v q || exit 1
rm -f "$ROOT/src/App_Data/CaseMana.db"
LOG=$(mktemp)
setsid "$ROOT/scripts/start.sh" > "$LOG" 2>&1 &
HOST=$!
trap 'kill -- -$HOST 2>/dev/null' EXIT
for _ in $(seq 1 120); do
    curl -sf -o /dev/null -m 60 "${DRAVAVIO_URL}AppLog.aspx" && break
    sleep 1
done
RUNNER="${NUGET_PACKAGES:-${HOME:-/root}/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
OUT=$(mktemp)
mono "$RUNNER" "$ROOT/tests/dravavio.Tests/bin/dravavio.Tests.dll" -noshadow -parallel none | tee "$OUT"
TOTAL=$(grep -o 'Total: [0-9]*' "$OUT" | tail -1 | grep -o '[0-9]*')
FAILED=$(grep -o 'Failed: [0-9]*' "$OUT" | tail -1 | grep -o '[0-9]*')
ERRORS=$(grep -o 'Errors: [0-9]*' "$OUT" | tail -1 | grep -o '[0-9]*')
FAILED=$(( ${FAILED:-0} + ${ERRORS:-0} ))
[ -n "${TOTAL:-}" ] || { cat "$LOG"; echo "0 passed, 1 failed"; exit 1; }
echo "$(( TOTAL - FAILED )) passed, $FAILED failed"
[ "$FAILED" -eq 0 ] && [ "$TOTAL" -gt 0 ]
