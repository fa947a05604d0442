#!/usr/bin/env bash
# Builds the site and starts it on http://127.0.0.1:$PORT/ (8080 unless set): nginx in front of
# fastcgi-mono-server4, both in the background. "bash run.sh stop" stops them.
# WELRIRIX_DB names the database file (src/App_Data/billing.db, Web.config's, unless set); it is
# created from src/schema.sql when it is missing. RUN_DIR holds the servers' files; NO_BUILD=1 skips the build.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
PORT=${PORT:-8080}
RUN_DIR=${RUN_DIR:-$ROOT/.run}
mkdir -p "$RUN_DIR"

if [ "${1:-}" = stop ]; then
    [ -f "$RUN_DIR/nginx.pid" ] && kill "$(cat "$RUN_DIR/nginx.pid")" 2>/dev/null || true
    [ -f "$RUN_DIR/fastcgi.pid" ] && kill "$(cat "$RUN_DIR/fastcgi.pid")" 2>/dev/null || true
    exit 0
fi

[ -n "${NO_BUILD:-}" ] || dotnet build src/Welririx.Billing.csproj -nologo -v q
DB=${WELRIRIX_DB:-$ROOT/src/App_Data/billing.db}
mkdir -p "$(dirname "$DB")"
[ -f "$DB" ] || sqlite3 "$DB" < src/schema.sql

cat > "$RUN_DIR/nginx.conf" <<CONF
user root;
worker_processes 1;
pid $RUN_DIR/nginx.pid;
error_log $RUN_DIR/nginx-error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $RUN_DIR;
    fastcgi_temp_path $RUN_DIR;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        location = / { rewrite ^ /start.axd last; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass unix:$RUN_DIR/fastcgi.sock;
        }
    }
}
CONF

rm -f "$RUN_DIR/fastcgi.sock"
nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=unix:"$RUN_DIR/fastcgi.sock" > "$RUN_DIR/fastcgi.log" 2>&1 &
echo $! > "$RUN_DIR/fastcgi.pid"
for _ in $(seq 150); do [ -S "$RUN_DIR/fastcgi.sock" ] && break; sleep 0.2; done
nginx -p "$RUN_DIR" -c "$RUN_DIR/nginx.conf"
echo "Feature Switches Setup: http://127.0.0.1:$PORT/"
