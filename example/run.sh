#!/usr/bin/env bash
# Starts the example site: the SQL Server stand-in, fastcgi-mono-server4 with this folder, then
# nginx on 127.0.0.1:8080 in the foreground. When nginx ends (Ctrl+C), the other two end with it.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/../src/DataBase.csproj" -o "$here/bin"
dotnet build "$here/../stubs/SqlServer/SqlServer.csproj"
cd "$here"
mkdir -p logs
# a new database file gets the table; the port is the one in web.config
script=""
[ -f App_Data/Guest.db ] || script=App_Data/Guest.sql
mono ../stubs/SqlServer/bin/Debug/net48/SqlServerStub.exe 14331 App_Data/Guest.db $script &
stub=$!
fastcgi-mono-server4 /applications=/:"$here" /socket=tcp:127.0.0.1:9000 &
fastcgi=$!
trap 'kill $stub $fastcgi' EXIT
nginx -p "$here/" -c nginx.conf -e logs/error.log
