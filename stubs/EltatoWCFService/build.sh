#!/usr/bin/env bash
# Stand-in for the WCF transfer service: builds it into stubs/EltatoWCFService/bin.
cd "$(dirname "$0")" && dotnet build EltatoWCFService.csproj -v q -nologo
