#!/usr/bin/env bash
# Builds the example and the native stand-ins beside it, and runs it under Mono (in Xvfb when there is no display).
set -u
cd "$(dirname "$0")"
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a "$PWD/run.sh" "$@"
fi
dotnet build Example.csproj -c Release -nologo -v q -clp:ErrorsOnly || exit 1
out=bin/Release/net48
for c in ../stubs/native/*.c; do
  gcc -shared -fPIC -O2 -o "$out/lib$(basename "$c" .c).so" "$c" || exit 1
done
mono "$out/Example.exe"
