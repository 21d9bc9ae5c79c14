#!/bin/bash
# Starts the stand-ins the server console runs with on this machine, installing what is missing
# from Debian's packages first: MariaDB (for SQL Server, through stubs/OleDb) with the database
# made afresh from src/schema.sql. Safe to run again.
set -e
cd "$(dirname "$0")/.."
ROOT=$(pwd)
RUN="$ROOT/stubs/run"
mkdir -p "$RUN"

PACKAGES="mono-complete mariadb-server xvfb poppler-utils"
MISSING=""
for p in $PACKAGES; do dpkg -s "$p" >/dev/null 2>&1 || MISSING="$MISSING $p"; done
if [ -n "$MISSING" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $MISSING >/dev/null
fi

# MariaDB on 127.0.0.1:3306; the code spells some tables in lower case
CNF=/etc/mysql/mariadb.conf.d/99-serverconsole.cnf
if [ ! -f "$CNF" ]; then
  printf '[mysqld]\nlower_case_table_names=1\nbind-address=127.0.0.1\nport=3306\n' > "$CNF"
  if mysqladmin ping >/dev/null 2>&1; then service mariadb restart >/dev/null; fi
fi
if ! mysqladmin ping >/dev/null 2>&1; then service mariadb start >/dev/null; fi
for i in $(seq 1 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
mysql -uroot < "$ROOT/src/schema.sql"
echo "MariaDB: database serverconsole made afresh from src/schema.sql"
