#!/usr/bin/env bash
# bash run.sh start: builds velrilio, starts the SQL Server stand-in, the stand-in web services
# and the web service (http://127.0.0.1:8080/Service.asmx), and stays up until stopped.
# bash run.sh test: the same on a new database, then runs the tests and stops everything.
set -eu
cd "$(dirname "$0")"
export MONO_IOMAP=all
mkdir -p .run
dotnet build src/velrilio.csproj
mcs stubs/SqlServer.cs -r:System.Data.dll -r:Mono.Data.Sqlite.dll -out:.run/SqlServer.exe
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
if [ "${1:-}" = test ]; then rm -f .run/renlenia.db; fi
mono .run/SqlServer.exe .run/renlenia.db db/schema.sql > .run/sqlserver.log 2>&1 &
fastcgi-mono-server4 --applications=/:"$PWD/web" --socket=tcp:127.0.0.1:9000 > .run/web.log 2>&1 &
fastcgi-mono-server4 --applications=/:"$PWD/stubs" --socket=tcp:127.0.0.1:9001 > .run/stubs.log 2>&1 &
nginx -p "$PWD" -c host/nginx.conf &
for port in 1433 8080 8081 9000 9001; do
    timeout 60 bash -c "until (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.5; done"
done
if [ "${1:-}" = test ]; then
    dotnet test tests
else
    echo "Serving http://127.0.0.1:8080/Service.asmx; Ctrl-C stops."
    wait
fi
