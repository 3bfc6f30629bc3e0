#!/usr/bin/env bash
# Runs the tests: builds once, then each area in a test process of its own (the program is a
# singleton with one profile per process, so each area starts it afresh in an emptied scratch
# home), under Xvfb. Prints a plain closing line with the counts; exits non-zero when a test fails.
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
project=tests/BellaRia.Tests/BellaRia.Tests.csproj
dotnet build "$project" -nologo -v q || exit 1
areas=(
  "StartTests GeoCalcTests"
  "SessionTests AiObjectTests"
  "LiveTrafficTests SimAiTrafficTests TrafficFilterTests FeedParsingTests"
  "SceneryTests BglTests OfflineTrafficTests"
  "AircraftDatabaseTests OfflineModelsTests TransponderTests NetworkedSetupTests ModelChoiceTests"
  "WeatherTests KmlTests"
  "RoutingTests"
)
passed=0 failed=0 status=0
for area in "${areas[@]}"; do
  filter=$(printf 'FullyQualifiedName~BellaRia.Tests.%s.|' $area); filter=${filter%|}
  log=$(mktemp)
  timeout 900 xvfb-run -a dotnet test "$project" --no-build --filter "$filter" 2>&1 | tee "$log"
  [ "${PIPESTATUS[0]}" -eq 0 ] || status=1
  line=$(grep -E 'Failed: *[0-9]+, Passed: *[0-9]+' "$log" | tail -n 1)
  [ -n "$line" ] || { echo "no result for: $area"; status=1; }
  failed=$((failed + $(sed -n 's/.*Failed: *\([0-9]*\),.*/\1/p' <<<"$line" || echo 0)))
  passed=$((passed + $(sed -n 's/.*Passed: *\([0-9]*\),.*/\1/p' <<<"$line" || echo 0)))
  rm -f "$log"
done
echo "$passed passed, $failed failed"
exit $status
