#!/usr/bin/env bash
# Builds the site and serves it at http://127.0.0.1:8080/ (fastcgi-mono-server4 behind nginx), with
# the SQL Server stand-in on 127.0.0.1:14330, until stopped. "bash run.sh test" builds, starts the
# same, runs the tests against them and stops.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
dotnet build src/SampleWebApp.csproj
dotnet build stubs/SqlServer/SqlServer.csproj -o run/SqlServer
mkdir -p run/tmp
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
dotnet run/SqlServer/SqlServer.dll 14330 db/schema.sql db/sample-data.sql &
fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
nginx -p "$root/run/" -c "$root/deploy/nginx.conf" -g 'daemon off;' &
for port in 14330 9000 8080; do
    until (exec 3<> /dev/tcp/127.0.0.1/$port) 2> /dev/null; do sleep 1; done
done
if [ "${1:-}" = test ]; then
    dotnet test tests/SampleWebApp.Tests
else
    echo "Serving http://127.0.0.1:8080/ until stopped (Ctrl-C)."
    wait
fi
