#!/usr/bin/env bash
# Builds the library, the stand-ins, the example and the tests, runs the tests under Mono (in Xvfb when there is
# no display) and ends with the line "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q -c Release || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
display=(xvfb-run -a)
[ -n "${DISPLAY:-}" ] && display=()
out=$(mktemp)
"${display[@]}" mono "$runner" tests/bin/Release/net48/Tests.dll -noshadow -parallel none 2>&1 | tee "$out"
status=${PIPESTATUS[0]}
summary=$(grep -o 'Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*' "$out" | tail -n 1)
rm -f "$out"
read -r total errors failed skipped <<< "$(echo "$summary" | tr -dc '0-9 ' | tr -s ' ')"
echo "$(( ${total:-0} - ${failed:-0} - ${skipped:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
[ -n "$summary" ] && [ "$status" -eq 0 ] && [ "${failed:-1}" -eq 0 ] && [ "${errors:-1}" -eq 0 ]
