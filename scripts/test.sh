#!/usr/bin/env bash
# The one test command: installs what is missing, builds, starts MariaDB and the stand-ins,
# loads a fresh database, runs every test project under tests/ and stops what it started.
# Prints "N passed, N failed" last.
source "$(dirname "$0")/lib.sh"
install_deps || exit 1
build_all || exit 1
trap stop_started EXIT
# A fresh database numbers its rows anew: the stand-ins' stored objects go with the old one.
rm -rf /tmp/eltato-wcf-storage "$RUN/s3"
start_mariadb && load_schema fresh && start_all || exit 1
dlls=()
for p in "$ROOT"/tests/*/*.csproj; do
  n=$(basename "$p" .csproj)
  dlls+=("$(dirname "$p")/bin/$n.dll")
done
runner=$(ls "$HOME"/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
mono "$runner" "${dlls[@]}" -parallel none -noshadow -xml "$RUN/results.xml"
python3 - "$RUN/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
t = ET.parse(sys.argv[1]).getroot().findall("assembly")
passed = sum(int(a.get("passed", 0)) for a in t)
failed = sum(int(a.get("failed", 0)) + int(a.get("errors", 0)) for a in t)
print("%d passed, %d failed" % (passed, failed))
sys.exit(1 if failed or not passed else 0)
PY
