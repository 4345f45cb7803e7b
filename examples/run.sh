#!/usr/bin/env bash
# Builds the example and the native stand-ins beside it, and runs it under Mono (in Xvfb when there is no display).
set -u
cd "$(dirname "$0")"
dotnet build Example.csproj -c Release -nologo -v q -clp:ErrorsOnly || exit 1
out=bin/Release/net48
for c in ../stubs/native/*.c; do
  gcc -shared -fPIC -O2 -o "$out/lib$(basename "$c" .c).so" "$c" || exit 1
done
if [ -z "${DISPLAY:-}" ]; then
  displayfile=$(mktemp)
  Xvfb -displayfd 5 -screen 0 1280x1024x24 -nolisten tcp 5>"$displayfile" >/dev/null 2>&1 &
  xvfb=$!
  trap 'kill $xvfb 2>/dev/null; rm -f "$displayfile"' EXIT
  for _ in $(seq 100); do [ -s "$displayfile" ] && break; sleep 0.1; done
  export DISPLAY=":$(head -n 1 "$displayfile")"
fi
mono "$out/Example.exe"
