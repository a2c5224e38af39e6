#!/usr/bin/env bash
# Starts the update site's stand-in (stubs/UpdateServer) and the example host, as README.md says.
# Where there is no display, start it as README.md says, with a window manager.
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
# After installing updates the example starts itself again; that process is no child of this script but
# keeps its standard output, so cat ends, and the stand-in stops, only when the last example has ended.
http_proxy="http://127.0.0.1:$port" mono example/bin/Debug/net48/Example.exe | cat
