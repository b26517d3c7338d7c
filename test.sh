#!/usr/bin/env bash
# Builds and serves the page (start.sh), builds the tests and runs them against it over HTTP;
# ends with the line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
bash start.sh || exit 1
dotnet build tests/AdjustDocument.Tests.csproj -nologo -v q || exit 1
dotnet test tests/AdjustDocument.Tests.csproj --no-build 2>&1 | tee run/test.log
status=${PIPESTATUS[0]}
summary=$(grep -E 'Passed:|Failed:' run/test.log | tail -n 1)
passed=$(sed -nE 's/.*Passed: *([0-9]+).*/\1/p' <<<"$summary")
failed=$(sed -nE 's/.*Failed: *([0-9]+).*/\1/p' <<<"$summary")
echo "${passed:-0} passed, ${failed:-0} failed"
exit "$status"
