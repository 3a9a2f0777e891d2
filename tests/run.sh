#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono with a virtual display; ends with "N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build meldaNix.sln -nologo -v q
packages="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
results="$(mktemp)"
status=0
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/meldaNix.Tests/bin/Debug/net48/meldaNix.Tests.dll -noshadow -xml "$results" || status=$?
python3 - "$results" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {int(a.get('skipped'))} skipped")
PY
exit $status
