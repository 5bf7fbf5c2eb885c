#!/bin/bash
# Installs what is missing (mono-devel, libgdiplus, xvfb, xauth, postgresql), starts PostgreSQL 15,
# ensures role crs (password crs), databases crs, udpsys, ois, and loads the schemas:
# db/*.sql into crs, stubs/ois/*.sql into ois, stubs/udpsys/*.sql into udpsys.
# A database's schema `public` is dropped and reloaded only when its sql files changed
# (their checksum is kept as the database's comment). Safe to run twice. Runs as root.
# CRS_DB_SUFFIX (default empty) is appended to the database names, so that two working copies
# with different schemas can each have their own databases (point their App.config files at them).
set -euo pipefail
cd "$(dirname "$0")/.."

missing=()
for p in mono-devel libgdiplus xvfb xauth postgresql; do
  dpkg-query -W -f='${Status}' "$p" 2>/dev/null | grep -q 'install ok installed' || missing+=("$p")
done
if [ ${#missing[@]} -gt 0 ]; then
  echo "setup: installing ${missing[*]}"
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq
  apt-get install -y -qq "${missing[@]}"
fi

if ! pg_isready -q -h 127.0.0.1 -p 5432; then
  # A machine stopped without shutting PostgreSQL down keeps its lock files, and their pid may now be
  # another program's. pg_ctlcluster start drops such a postmaster.pid itself, not the socket's lock.
  lock=/var/run/postgresql/.s.PGSQL.5432.lock
  if [ -f "$lock" ] && ! grep -qa postgres "/proc/$(head -1 "$lock")/cmdline" 2>/dev/null; then rm -f "$lock"; fi
  pg_ctlcluster --skip-systemctl-redirect 15 main start
fi
for _ in $(seq 30); do pg_isready -q -h 127.0.0.1 -p 5432 && break; sleep 1; done
pg_isready -q -h 127.0.0.1 -p 5432 || { tail -n 20 /var/log/postgresql/postgresql-15-main.log; exit 1; }

admin() { (cd / && runuser -u postgres -- psql -qAtX -v ON_ERROR_STOP=1 "$@"); }
admin -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'crs') THEN CREATE ROLE crs; END IF; END \$\$;"
admin -c "ALTER ROLE crs WITH LOGIN SUPERUSER PASSWORD 'crs';"

load() { # load DB FILES...: creates DB if missing, reloads its schema when the files changed
  local db=$1; shift
  [ -n "$(admin -c "SELECT 1 FROM pg_database WHERE datname = '$db'")" ] || admin -c "CREATE DATABASE $db OWNER crs;"
  [ $# -gt 0 ] || return 0
  local sum; sum=$(sha256sum "$@" | sha256sum | cut -c1-64)
  [ "$(admin -c "SELECT shobj_description(oid, 'pg_database') FROM pg_database WHERE datname = '$db'")" != "schema $sum" ] || return 0
  echo "setup: loading $* into $db"
  local args=(); for f in "$@"; do args+=(-f "$f"); done
  PGPASSWORD=crs PGOPTIONS="-c client_min_messages=warning" psql -qX -v ON_ERROR_STOP=1 --single-transaction -h 127.0.0.1 -U crs -d "$db" \
    -c "DROP SCHEMA IF EXISTS public CASCADE; CREATE SCHEMA public;" "${args[@]}"
  admin -c "COMMENT ON DATABASE $db IS 'schema $sum';"
}
shopt -s nullglob
sfx=${CRS_DB_SUFFIX:-}
load "crs$sfx" db/*.sql
load "udpsys$sfx" stubs/udpsys/*.sql
load "ois$sfx" stubs/ois/*.sql
