#!/usr/bin/env bash
# ./run.sh start | stop | check  — runs the back end locally (127.0.0.1 only), see README.md.
# start: build src, PostgreSQL 15 on :5433, stub services (:8201 :8202 :8111), fastcgi-mono-server4 (:9100), nginx (:8080).
set -uo pipefail
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
RUN="$ROOT/.run"
PGBIN=/usr/lib/postgresql/15/bin
PGDATA=/tmp/welvenix-pg/data   # outside the checkout, which user postgres may not be able to reach
PGRUN=/tmp/welvenix-pg/run     # socket + log, owned by postgres
URL="http://127.0.0.1:8080/"

die() { echo "run.sh: $*" >&2; exit 1; }
as_pg() { runuser -u postgres -- "$@"; }
psql_pg() { as_pg env PGOPTIONS="-c client_min_messages=warning" "$PGBIN/psql" -X -q -v ON_ERROR_STOP=1 -h "$PGRUN" -p 5433 "$@"; }

wait_port() {  # wait_port PORT NAME PIDFILE
  for _ in $(seq 1 120); do
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    if [ -n "${3:-}" ] && ! kill -0 "$(cat "$3")" 2>/dev/null; then die "$2 exited; see $RUN/$2.log"; fi
    sleep 0.5
  done
  die "$2 did not answer on port $1 within 60 s; see $RUN/$2.log"
}

start_pg() {
  mkdir -p "$PGDATA" "$PGRUN" && chown postgres:postgres /tmp/welvenix-pg "$PGDATA" "$PGRUN" && chmod 700 "$PGDATA"
  if [ ! -f "$PGDATA/PG_VERSION" ]; then
    as_pg "$PGBIN/initdb" -D "$PGDATA" -U postgres -E UTF8 --locale=C.UTF-8 \
      --auth-local=trust --auth-host=scram-sha-256 >"$RUN/initdb.log" 2>&1 || die "initdb failed; see $RUN/initdb.log"
  fi
  as_pg "$PGBIN/pg_ctl" -D "$PGDATA" -l "$PGRUN/postgres.log" -w -t 60 \
    -o "-c listen_addresses=127.0.0.1 -p 5433 -k $PGRUN" start >/dev/null || die "postgres failed; see $PGRUN/postgres.log"
  head -1 "$PGDATA/postmaster.pid" >"$RUN/postgres.pid"
  psql_pg -U postgres -d postgres <<'SQL' || die "creating role/database failed"
DO $$ BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'welvenix') THEN
    CREATE ROLE welvenix LOGIN PASSWORD 'welvenix';
  END IF;
END $$;
DROP DATABASE IF EXISTS welvenix WITH (FORCE);
CREATE DATABASE welvenix OWNER welvenix ENCODING 'UTF8' TEMPLATE template0;
SQL
  if [ -f "$ROOT/src/DBModel/Schema.sql" ]; then
    psql_pg -U welvenix -d welvenix <"$ROOT/src/DBModel/Schema.sql" >"$RUN/schema.log" 2>&1 \
      || die "loading src/DBModel/Schema.sql failed; see $RUN/schema.log"
  else
    echo "run.sh: warning: src/DBModel/Schema.sql not found; database welvenix is empty" >&2
  fi
}

start() {
  stop quiet
  mkdir -p "$RUN/nginx" "$RUN/stubs" && chmod 755 "$RUN"
  echo "Building src ..."
  dotnet build "$ROOT/src/WelveNix.WebAPI.csproj" -nologo -v q >"$RUN/build.log" 2>&1 \
    || { tail -30 "$RUN/build.log"; die "build failed; see $RUN/build.log"; }
  start_pg
  python3 "$ROOT/stubs/services.py" --record-dir "$RUN/stubs" >"$RUN/stubs.log" 2>&1 &
  echo $! >"$RUN/stubs.pid"
  (cd "$ROOT/src" && MONO_IOMAP=all exec fastcgi-mono-server4 "/applications=/:$ROOT/src" \
     /socket=tcp:127.0.0.1:9100) >"$RUN/fastcgi.log" 2>&1 &
  echo $! >"$RUN/fastcgi.pid"
  cat >"$RUN/nginx.conf" <<EOF
daemon off;
user root;
worker_processes 1;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events { worker_connections 256; }
http {
  access_log $RUN/nginx/access.log;
  client_body_temp_path $RUN/nginx/client_body;
  proxy_temp_path $RUN/nginx/proxy;
  fastcgi_temp_path $RUN/nginx/fastcgi;
  uwsgi_temp_path $RUN/nginx/uwsgi;
  scgi_temp_path $RUN/nginx/scgi;
  client_max_body_size 20m;
  fastcgi_read_timeout 300s;
  server {
    listen 127.0.0.1:8080;
    root $ROOT/src;
    location / {
      fastcgi_pass 127.0.0.1:9100;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
EOF
  nginx -c "$RUN/nginx.conf" -p "$RUN/nginx" -e "$RUN/nginx/error.log" >"$RUN/nginx.log" 2>&1 &
  echo $! >"$RUN/nginx.pid"
  wait_port 8201 stubs "$RUN/stubs.pid"; wait_port 8202 stubs "$RUN/stubs.pid"; wait_port 8111 stubs "$RUN/stubs.pid"
  wait_port 9100 fastcgi "$RUN/fastcgi.pid"; wait_port 8080 nginx "$RUN/nginx.pid"
  echo "Warming up the app (first request runs Application_Start) ..."
  code=$(curl -s -o /dev/null -w '%{http_code}' --max-time 180 "$URL") || true
  echo "GET / -> HTTP ${code:-none}"
  echo "Back end running at $URL"
}

stop() {  # kill by the PIDs recorded under .run/ only
  for name in nginx fastcgi stubs; do
    f="$RUN/$name.pid"; [ -f "$f" ] || continue
    pid=$(cat "$f")
    if [ -n "$pid" ] && kill -0 "$pid" 2>/dev/null; then
      kill "$pid" 2>/dev/null
      for _ in $(seq 1 40); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
      kill -0 "$pid" 2>/dev/null && kill -9 "$pid" 2>/dev/null
    fi
    rm -f "$f"
  done
  if [ -f "$PGDATA/postmaster.pid" ]; then
    as_pg "$PGBIN/pg_ctl" stop -D "$PGDATA" -m fast -w >/dev/null 2>&1 || echo "run.sh: pg_ctl stop failed" >&2
  fi
  rm -f "$RUN/postgres.pid"
  [ "${1:-}" = quiet ] || echo "Stopped."
}

check() {
  trap 'stop' EXIT
  start
  export WELVENIX_URL="$URL"
  dotnet test "$ROOT/tests/WelveNix.Tests" -nologo 2>&1 | tee "$RUN/tests.log"
  rc=${PIPESTATUS[0]}
  sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$RUN/tests.log"
  exit "$rc"
}

case "${1:-}" in
  start) start ;;
  stop) stop ;;
  check) check ;;
  *) echo "usage: $0 start|stop|check" >&2; exit 2 ;;
esac
