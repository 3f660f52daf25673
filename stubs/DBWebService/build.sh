#!/usr/bin/env bash
# Stand-in for the DB web service: puts the built BusinessLogic, DataAccess and AWS SDK assemblies
# from out/ into bin/, where ASP.NET loads them for DBOperationsService.asmx, and compiles the
# web server (Host.cs) there with Mono's compiler.
DIR=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$DIR/bin"
cp "$DIR"/../../out/BusinessLogic.dll "$DIR"/../../out/DataAccess.dll "$DIR"/../../out/AWSSDK*.dll "$DIR/bin/" || exit 1
mcs -nologo -out:"$DIR/bin/DBWebServiceHost.exe" -r:System.Web "$DIR/Host.cs"
