#!/usr/bin/env bash
# Starts G-Watch headless as on the device: a 240x320 Xvfb screen (display ${GWATCH_DISPLAY:-:5}),
# matchbox-window-manager playing the device shell, then GWatch.exe under mono from bin/.
# Look at it with `DISPLAY=:5 import -window root shot.png`, tap with `DISPLAY=:5 xdotool mousemove X Y click 1`.
set -u
cd "$(dirname "$0")"
[ -f bin/GWatch.exe ] || dotnet build GWatch.csproj -nologo -v q || exit 1
d=${GWATCH_DISPLAY:-:5}
Xvfb $d -screen 0 240x320x24 -nolisten tcp >/dev/null 2>&1 & xvfb=$!
sleep 1
DISPLAY=$d matchbox-window-manager -use_titlebar no >/dev/null 2>&1 & wm=$!
trap 'kill $wm $xvfb 2>/dev/null' EXIT
sleep 1
cd bin && DISPLAY=$d MONO_IOMAP=all PATH="$PWD/../stubs/bin:$PATH" mono GWatch.exe
