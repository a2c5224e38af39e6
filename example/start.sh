#!/usr/bin/env bash
# Starts the update site's stand-in (stubs/UpdateServer) and the example host, as README.md says.
# Where there is no display: xvfb-run -a example/start.sh
set -e
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -v q -nologo
dotnet build stubs/UpdateServer/UpdateServer.csproj -v q -nologo
export LocalAppData="${LocalAppData:-$HOME/.local/share/LorsaRixExample}"
export MONO_IOMAP=all
mkdir -p "$LocalAppData/Microsoft" "$LocalAppData/UpdateServer"
port="${UPDATE_SERVER_PORT:-18080}"
mono stubs/UpdateServer/bin/Debug/net48/UpdateServer.exe "$port" "$LocalAppData/UpdateServer" &
trap "kill $!" EXIT
http_proxy="http://127.0.0.1:$port" mono example/bin/Debug/net48/Example.exe
