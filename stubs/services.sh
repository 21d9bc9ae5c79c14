#!/bin/bash
# Starts the stand-ins the server console runs with on this machine, installing what is missing
# from Debian's packages first: MariaDB (for SQL Server, through stubs/OleDb) with the database
# made afresh from src/schema.sql, the mail server (stubs/smtp_server.py) and the web API and
# meter-reading service stand-in (stubs/WebApi). Runtime files go to stubs/run. Safe to run again.
set -e
cd "$(dirname "$0")/.."
ROOT=$(pwd)
RUN="$ROOT/stubs/run"
mkdir -p "$RUN"

PACKAGES="mono-complete mariadb-server xvfb poppler-utils python3-aiosmtpd openssl"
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

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
started() { [ -f "$RUN/$1.pid" ] && kill -0 "$(cat "$RUN/$1.pid")" 2>/dev/null; }
wait_for() { for i in $(seq 1 60); do listening "$1" && return 0; sleep 1; done; echo "port $1 did not open" >&2; exit 1; }

# mail server on 127.0.0.1:2525, STARTTLS with a certificate for localhost that Mono trusts; one
# certificate for the machine, so that checkouts side by side do not trust two for localhost
CERTS=/var/lib/serverconsole-stubs
if [ ! -f "$CERTS/cert.pem" ]; then
  mkdir -p "$CERTS"
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$CERTS/key.pem" -out "$CERTS/cert.pem" -days 3650 \
    -subj "/CN=localhost" -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" 2>/dev/null
fi
cert-sync --user "$CERTS/cert.pem" >/dev/null
if ! started smtp; then
  nohup /usr/bin/python3 "$ROOT/stubs/smtp_server.py" "$CERTS/cert.pem" "$CERTS/key.pem" "$RUN/mail-outbox" > "$RUN/smtp.log" 2>&1 &
  echo $! > "$RUN/smtp.pid"
fi
wait_for 2525
wait_for 2526
echo "Mail server: 127.0.0.1:2525 (STARTTLS) and 127.0.0.1:2526 (no TLS), outbox $RUN/mail-outbox"

# web API on 127.0.0.1:8081 and meter-reading service on 127.0.0.1:8082
if ! started webapi; then
  dotnet build "$ROOT/stubs/WebApi/WebApi.csproj" -nologo -v q > "$RUN/webapi-build.log" || { cat "$RUN/webapi-build.log"; exit 1; }
  nohup mono "$ROOT/stubs/WebApi/bin/Debug/net48/WebApiStandIn.exe" "$RUN" > "$RUN/webapi.log" 2>&1 &
  echo $! > "$RUN/webapi.pid"
fi
wait_for 8081
wait_for 8082
echo "Web API: http://127.0.0.1:8081, outbox $RUN/api-outbox; meter-reading service: http://127.0.0.1:8082/MeterReadingService, data $RUN/data/metercenter.json"
