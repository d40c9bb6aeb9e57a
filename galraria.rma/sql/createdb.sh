#!/bin/sh
# Creates the helpdesk database on a local PostgreSQL if it is absent, then loads the schema,
# the functions and the first data (all safe to load again).
# Usage: createdb.sh [host] [port] [dbname]   (user: $PGUSER, default postgres)
set -e
HOST=${1:-127.0.0.1}
PORT=${2:-5432}
DB=${3:-helpdesk}
DIR=$(cd "$(dirname "$0")" && pwd)
export PGUSER=${PGUSER:-postgres}
if [ -z "$(psql -h "$HOST" -p "$PORT" -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$DB'")" ]; then
	createdb -h "$HOST" -p "$PORT" -E UTF8 "$DB"
fi
for f in "$DIR"/*.sql; do
	PGOPTIONS="-c client_min_messages=warning" psql -q -X -o /dev/null -v ON_ERROR_STOP=1 -h "$HOST" -p "$PORT" -d "$DB" -f "$f"
done
