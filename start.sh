#!/usr/bin/env bash
# Builds the service, starts its stand-ins with their demo data (stubs/stands.sh) and runs it under
# mono-service, the stand-in for the Service Control Manager, until Ctrl-C (SIGTERM stops it cleanly).
# Its log: src/bin/Debug/net48/log/CityWorksService.log
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/src/CityWorksService.csproj" -nologo -v q
"$root/stubs/stands.sh" start
"$root/stubs/stands.sh" seed
trap '"$root/stubs/stands.sh" stop' EXIT
bin="$root/src/bin/Debug/net48"
rm -f "$root/.run/service.lock"
mono-service --no-daemon -l:"$root/.run/service.lock" -d:"$bin" "$bin/CityWorksService.exe" &
svc=$!
trap 'kill -TERM $svc 2>/dev/null || true; wait $svc || true; "$root/stubs/stands.sh" stop' EXIT INT TERM
wait $svc
