#!/usr/bin/env bash
# Starts a throwaway PostgreSQL 15 server on 127.0.0.1 (port BACKOFFICE_PG_PORT, default 55432),
# unless one already answers there, then creates the database "backoffice" anew and loads the
# Oracle stand-in's compat SQL and the project's schema.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
port=${BACKOFFICE_PG_PORT:-55432}
bin=/usr/lib/postgresql/15/bin
data=/tmp/backoffice-pg-$port
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
if ! "$bin/pg_isready" -q -h 127.0.0.1 -p "$port"; then
  rm -rf "$data" && mkdir -p "$data"
  [ "$(id -u)" = 0 ] && chown postgres "$data"
  as_postgres "$bin/initdb" -D "$data" -A trust -U postgres >/dev/null
  as_postgres "$bin/pg_ctl" -D "$data" -l "$data/server.log" -w \
    -o "-c listen_addresses=127.0.0.1 -p $port -k $data" start >/dev/null
fi
psql_do() { psql -h 127.0.0.1 -p "$port" -U postgres -v ON_ERROR_STOP=1 -q "$@"; }
psql_do -d postgres -c "DROP DATABASE IF EXISTS backoffice WITH (FORCE)" -c "CREATE DATABASE backoffice"
for f in "$top"/stubs/*.sql "$top"/db/*.sql; do psql_do -d backoffice -f "$f"; done
echo "PostgreSQL on 127.0.0.1:$port, database backoffice loaded"
