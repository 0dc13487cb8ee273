#!/usr/bin/env bash
# ./run.sh start: the program in Development at http://localhost:5080 (Swagger UI at /swagger).
# ./run.sh test:  builds and runs the tests.
# Either first installs (Debian's packages) and starts PostgreSQL and RabbitMQ where they are missing or down,
# and starts the stand-ins in stubs/ at http://localhost:5090 where they are not running (log: /tmp/mivivia-stubs.log).
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v pg_ctlcluster >/dev/null || ! command -v rabbitmq-server >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql rabbitmq-server
fi
pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
runuser -u postgres -- psql -qc "ALTER USER postgres PASSWORD 'postgres'"
rabbitmqctl -q status >/dev/null 2>&1 || rabbitmq-server -detached
for _ in $(seq 60); do rabbitmqctl -q await_startup >/dev/null 2>&1 && break; sleep 1; done

up() { (exec 3<>/dev/tcp/127.0.0.1/5090) 2>/dev/null; }
if ! up; then
    dotnet build stubs/Stubs.csproj -v q -nologo
    dotnet stubs/bin/Debug/net10.0/Stubs.dll --contentRoot "$PWD/stubs" > /tmp/mivivia-stubs.log 2>&1 &
    trap "kill $!" EXIT
    for _ in $(seq 60); do up && break; sleep 1; done
fi

case "${1:-}" in
    start) ASPNETCORE_ENVIRONMENT=Development dotnet run --project Mivivia.Market.csproj ;;
    test) dotnet test tests/Mivivia.Market.Tests.csproj ;;
    *) echo "usage: ./run.sh start|test" >&2; exit 2 ;;
esac
