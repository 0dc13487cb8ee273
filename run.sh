#!/usr/bin/env bash
# ./run.sh start: the program in Development at http://localhost:5080 (Swagger UI at /swagger).
# ./run.sh test:  builds and runs the tests.
# Either first installs (Debian's packages) and starts PostgreSQL and RabbitMQ where they are missing or down.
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

case "${1:-}" in
    start) ASPNETCORE_ENVIRONMENT=Development dotnet run --project Mivivia.Market.csproj ;;
    test) dotnet test tests/Mivivia.Market.Tests.csproj ;;
    *) echo "usage: ./run.sh start|test" >&2; exit 2 ;;
esac
