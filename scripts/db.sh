#!/usr/bin/env bash
# Starts PostgreSQL and creates the role "ga" and the database named by $1 (default "ga") when they
# are missing; with "--fresh" as $2 the database is first dropped, so that it starts empty. The web
# handlers' tables (src/BLL/schema.sql) are created in it where missing.
set -e
db=${1:-ga}
pg_ctlcluster 15 main start 2>/dev/null || pg_ctlcluster 15 main status >/dev/null
sql() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qAt -c "$1"; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'ga'")" = 1 ] || sql "CREATE ROLE ga LOGIN PASSWORD 'ga'"
[ "$2" = --fresh ] && sql "DROP DATABASE IF EXISTS $db"
[ "$(sql "SELECT 1 FROM pg_database WHERE datname = '$db'")" = 1 ] || sql "CREATE DATABASE $db OWNER ga"
PGOPTIONS=--client-min-messages=warning runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q -d "$db" -c "SET ROLE ga" -f "$(dirname "$0")/../src/BLL/schema.sql"
