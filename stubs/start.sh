#!/usr/bin/env bash
# Starts the stand-ins when they are down, then runs the given command with their settings:
#   KK_DB           the stand-in database's connection string (the ERP's "us")
#   KK_SERVICE_URL  the KK web service stand-in's address (read by KKWebServer)
#   KK_STATE        the KK stand-in's state folder
# The database is a PostgreSQL cluster of its own (schemas c, t, y for the ERP's databases), run as
# user postgres when run as root. Everything lives in $KK_RUN (default /tmp/kk-stand-in).
set -e
here=$(cd "$(dirname "$0")" && pwd)
run=${KK_RUN:-/tmp/kk-stand-in}
pgport=${KK_PGPORT:-55432}
kkport=${KK_PORT:-55443}
mkdir -p "$run"
chmod 755 "$run"

as_pg() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
pgbin=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -n 1)
export PATH="$pgbin:$PATH"

if [ ! -f "$run/pg/PG_VERSION" ]; then
  mkdir -p "$run/pg"
  [ "$(id -u)" = 0 ] && chown postgres "$run/pg"
  as_pg initdb -D "$run/pg" -U postgres --auth=trust >"$run/initdb.log"
  fresh=1
fi
if ! as_pg pg_ctl -D "$run/pg" status >/dev/null 2>&1; then
  as_pg pg_ctl -D "$run/pg" -l "$run/pg/server.log" -w -o "-p $pgport -k /tmp -c listen_addresses=localhost" start >/dev/null
fi
if [ -n "${fresh:-}" ]; then
  psql -q -h localhost -p "$pgport" -U postgres -v ON_ERROR_STOP=1 -c "CREATE DATABASE kk"
  psql -q -h localhost -p "$pgport" -U postgres -d kk -v ON_ERROR_STOP=1 -f "$here/erp.sql"
  PGOPTIONS="-c search_path=t,public" psql -q -h localhost -p "$pgport" -U postgres -d kk -v ON_ERROR_STOP=1 \
    -f "$here/../Fennotor.Integration.KvalitetsKontroll/sql/KvalitetsKontroll.sql"
fi

if [ ! -f "$run/cert.pem" ]; then
  # A subject of its own, so that Mono's store doesn't take it for an earlier one.
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/O=KK stand-in $(date +%s%N)/CN=localhost" \
    -keyout "$run/key.pem" -out "$run/cert.pem" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -addext "basicConstraints=critical,CA:TRUE" 2>/dev/null
fi
# cert-sync makes the given list the user's whole trust list: this run's certificate is the one trusted.
cert-sync --user "$run/cert.pem" >/dev/null
if ! (exec 3<>"/dev/tcp/127.0.0.1/$kkport") 2>/dev/null; then
  dotnet build "$here/KKService" -o "$run/kkservice" -v q -nologo >"$run/kkservice-build.log"
  nohup dotnet "$run/kkservice/KKService.dll" --urls "https://localhost:$kkport" --state "$run/kk" \
    --user "${KK_USER:-kk}" --password "${KK_PASSWORD:-kk-secret}" \
    --Kestrel:Certificates:Default:Path "$run/cert.pem" --Kestrel:Certificates:Default:KeyPath "$run/key.pem" \
    >"$run/kkservice.log" 2>&1 &
  for i in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$kkport") 2>/dev/null && break; sleep 0.2; done
fi

export KK_DB="Host=localhost;Port=$pgport;Username=postgres;Database=kk"
export KK_SERVICE_URL="https://localhost:$kkport/ws/uni"
export KK_STATE="$run/kk" KK_USER="${KK_USER:-kk}" KK_PASSWORD="${KK_PASSWORD:-kk-secret}"
exec "$@"
