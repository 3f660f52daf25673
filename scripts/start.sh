#!/usr/bin/env bash
# Starts one program from out/ as its user runs it, with what it needs from stubs/:
#   bash scripts/start.sh UnInstallMoveXML|InstallUpdateConfig|InstallBringBackXML   (Forms, under xvfb)
#   bash scripts/start.sh ProcessUploadsService|SyncFilesService|SyncSharedFilesService (mono-service)
# Stand-ins started here stop again when the program ends (Ctrl+C ends a service).
source "$(dirname "$0")/lib.sh"
prog=$1
[ -n "$prog" ] || { echo "usage: $0 PROGRAM" >&2; exit 2; }
install_deps || exit 1
[ -f "$ROOT/out/$prog.exe" ] || build_all || exit 1
trap stop_started EXIT
start_mariadb || exit 1
mysql -N -e "SELECT 1 FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA='EltaTo' LIMIT 1" | grep -q 1 || load_schema || exit 1
cd "$ROOT/out" || exit 1
case "$prog" in
  UnInstallMoveXML|InstallUpdateConfig|InstallBringBackXML)
    start_sqlserver && xvfb-run -a mono "$prog.exe" ;;
  ProcessUploadsService|SyncFilesService|SyncSharedFilesService)
    start_all && mono-service --no-daemon -l:"$RUN/$prog.lock" "$prog.exe" ;;
  *) echo "unknown program $prog" >&2; exit 2 ;;
esac
