#!/usr/bin/env bash
# Installs what is missing, builds the library, the stand-ins and the tests, and runs the tests
# under Mono (in Xvfb when there is no display). Ends with "N passed, N failed".
set -u
cd "$(dirname "$0")"

need=()
command -v mono >/dev/null 2>&1 || need+=(mono-complete)
command -v Xvfb >/dev/null 2>&1 || need+=(xvfb)
command -v gcc >/dev/null 2>&1 || need+=(gcc)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}" || exit 1
fi

dotnet build tests/Tests.csproj -c Release -nologo -v q || exit 1
out=tests/bin/Release/net48
for c in stubs/native/*.c; do
  [ -e "$c" ] || continue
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

packages=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')
log=$(mktemp)
timeout 1800 mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" "$out/Tests.dll" \
  -noappdomain -parallel none "$@" 2>&1 | tee "$log"
summary=$(grep -E 'Total: [0-9]+' "$log" | tail -n 1)
rm -f "$log"
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$summary")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$summary")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$summary")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$summary")
total=${total:-0}; failed=${failed:-0}; errors=${errors:-0}; skipped=${skipped:-0}
failed=$((failed + errors))
echo "$((total - failed - skipped)) passed, $failed failed"
[ "$total" -gt 0 ] && [ "$failed" -eq 0 ]
