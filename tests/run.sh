#!/usr/bin/env bash
# Builds and runs all tests: starts PostgreSQL with the test database xdbtest (role xdb), the Oracle
# dictionary views and the SQL Server stand-in on it, then the xunit tests under Xvfb (Mono runs them).
set -euo pipefail
cd "$(dirname "$0")/.."
export XDB_PG="Host=127.0.0.1;Username=xdb;Password=xdb;Database=xdbtest"
export XDB_SQLSERVER="Data Source=127.0.0.1,${XDB_SQLSERVER_PORT:-14330};Initial Catalog=xdbtest;User ID=xdb;Password=xdb"
service postgresql start >/dev/null
su postgres -c "psql -qc \"DO \\\$\\\$BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'xdb') THEN CREATE ROLE xdb LOGIN PASSWORD 'xdb'; END IF; END\\\$\\\$\""
su postgres -c "psql -lqt" | cut -d'|' -f1 | grep -qw xdbtest || su postgres -c "createdb -O xdb xdbtest"
PGPASSWORD=xdb psql -q -h 127.0.0.1 -U xdb -d xdbtest -f stubs/oracle/dictionary_views.sql
dotnet build stubs/SqlServer -v q -nologo
mono stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe "${XDB_SQLSERVER_PORT:-14330}" "$XDB_PG" &
standin=$!
trap 'kill $standin' EXIT
for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/${XDB_SQLSERVER_PORT:-14330}") 2>/dev/null && break; sleep 0.2; done
xvfb-run -a dotnet test tests/XDBDesigner.Tests
