#!/usr/bin/env bash
# Installs (when absent) and starts PostgreSQL on 127.0.0.1:5432, the monitored PostgreSQL of the tests (jobs S7, S10, S11):
# login tm / tm in the pg_monitor role, database tm with pg_stat_statements.
set -euo pipefail
if ! ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || ! ls /usr/share/postgresql/*/extension/pg_stat_statements.control >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql postgresql-contrib >/dev/null
fi
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
data=/var/lib/postgresql/tm-data
pg() { runuser -u postgres -- "$bin/$@"; }
if ! pg pg_isready -q -h 127.0.0.1 -p 5432; then
  if [ ! -f "$data/PG_VERSION" ]; then
    mkdir -p "$data" && chown postgres:postgres "$data"
    pg initdb -D "$data" --auth-local=trust --auth-host=scram-sha-256 >/dev/null
  fi
  pg pg_ctl -D "$data" -l "$data/server.log" -w start \
    -o "-c listen_addresses=127.0.0.1 -c port=5432 -c unix_socket_directories=/tmp -c shared_preload_libraries=pg_stat_statements" >/dev/null
fi
sql() { PGOPTIONS=--client-min-messages=warning pg psql -h /tmp -p 5432 -U postgres -qtA "$@"; }
[ "$(sql -c "SELECT 1 FROM pg_roles WHERE rolname = 'tm'")" = 1 ] || sql -c "CREATE ROLE tm LOGIN PASSWORD 'tm' IN ROLE pg_monitor"
[ "$(sql -c "SELECT 1 FROM pg_database WHERE datname = 'tm'")" = 1 ] || sql -c "CREATE DATABASE tm OWNER tm"
sql -d tm -c "CREATE EXTENSION IF NOT EXISTS pg_stat_statements"
