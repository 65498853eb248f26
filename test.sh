#!/usr/bin/env bash
# Testy: instaluje brakujące pakiety, uruchamia PostgreSQL i zastępstwo SQL Servera, buduje,
# zakłada świeżą bazę briralor_test i uruchamia testy xunit pod Mono; kod wyjścia niezerowy, gdy test nie przejdzie.
set -euo pipefail
source "$(dirname "${BASH_SOURCE[0]}")/start.sh"
przygotuj
dropdb --if-exists --force briralor_test
zastepstwo briralor_test
rm -rf "$KORZEN/tests/bin/poczta"
RUNNER=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
set +e
mono "$RUNNER" "$KORZEN/tests/bin/Tests.dll" -noshadow | tee "$URUCHOM/testy.log"
wynik=${PIPESTATUS[0]}
set -e
# podsumowanie w jednej linii: N passed, N failed
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$URUCHOM/testy.log" | tail -1 |
  { read -r razem bledy nieudane pominiete && echo "$((razem - bledy - nieudane - pominiete)) passed, $((bledy + nieudane)) failed"; } || true
exit "$wynik"
