#!/usr/bin/env bash
# Builds G-Watch and its tests, then runs the tests under mono on a headless 240x320 screen
# (Xvfb + matchbox-window-manager), with Mono's registry emulation in an empty temporary HOME.
# Prints "N passed, N failed" last and exits non-zero when a test fails.
set -u
cd "$(dirname "$0")"
dotnet build tests/GWatch.Tests.csproj -nologo -v q || exit 1
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
n=20; while [ -e /tmp/.X$n-lock ]; do n=$((n+1)); done
Xvfb :$n -screen 0 240x320x24 -nolisten tcp >/dev/null 2>&1 & xvfb=$!
sleep 1
DISPLAY=:$n matchbox-window-manager -use_titlebar no >/dev/null 2>&1 & wm=$!
sleep 1
home=$(mktemp -d)
log=$(mktemp)
( cd bin && HOME=$home DISPLAY=:$n MONO_IOMAP=all PATH="$PWD/../stubs/bin:$PATH" \
  timeout 1200 mono "$runner" GWatch.Tests.dll -noappdomain -noshadow -parallel none "$@" ) 2>&1 | tee "$log"
kill $wm $xvfb 2>/dev/null
rm -rf "$home"
summary=$(grep -E "Total: [0-9]+" "$log" | tail -1)
rm -f "$log"
total=$(echo "$summary" | sed -n 's/.*Total: \([0-9]*\).*/\1/p')
failed=$(echo "$summary" | sed -n 's/.*Failed: \([0-9]*\).*/\1/p')
errors=$(echo "$summary" | sed -n 's/.*Errors: \([0-9]*\).*/\1/p')
skipped=$(echo "$summary" | sed -n 's/.*Skipped: \([0-9]*\).*/\1/p')
total=${total:-0}; failed=$(( ${failed:-0} + ${errors:-1} )); skipped=${skipped:-0}
passed=$(( total - ${failed} - skipped )); [ $passed -lt 0 ] && passed=0
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
