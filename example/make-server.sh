#!/bin/bash
# Makes the example's stand-in SAS server: one SQLite database per library, from the SQL here.
# usage: example/make-server.sh FOLDER
set -e
here="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$1"
for sql in "$here"/*.sql; do
  db="$1/$(basename "$sql" .sql).db"
  rm -f "$db"
  sqlite3 "$db" < "$sql"
done
