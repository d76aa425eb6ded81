#!/usr/bin/env bash
# Builds everything, starts the stand-ins (stubs/stands.sh), runs the xunit tests under Mono with
# xunit.runner.console, and stops the stand-ins again.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
dotnet build "$root/CityWorksService.sln" -nologo -v q
"$root/stubs/stands.sh" start
trap '"$root/stubs/stands.sh" stop' EXIT
cd "$root/tests/bin/Debug/net48"
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
status=0
mono "$runner" CityWorksService.Tests.dll -noshadow -parallel none -xml "$root/.run/results.xml" "$@" || status=$?
python3 - "$root/.run/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $status
