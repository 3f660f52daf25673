#!/usr/bin/env bash
# Stand-in for the WCF transfer service: runs it in the foreground on 127.0.0.1, port $1 (default 8082).
cd "$(dirname "$0")/bin" && MONO_IOMAP=all exec mono EltatoWCFService.exe "${1:-8082}"
