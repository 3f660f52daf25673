#!/usr/bin/env bash
# Stand-in for the DB web service: serves DBOperationsService.asmx on 127.0.0.1, in the foreground,
# on the port given (8081: http://127.0.0.1:8081/DBOperationsService.asmx), through Host.cs (in
# place of Debian's xsp4, which does not start on Debian's Mono 6.8).
DIR=$(cd "$(dirname "$0")" && pwd)
export MONO_IOMAP=all
exec mono "$DIR/bin/DBWebServiceHost.exe" "${1:-8081}" "$DIR"
