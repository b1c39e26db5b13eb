#!/usr/bin/env bash
# POS on this machine: `bash run.sh test` installs what is missing, builds, starts PostgreSQL and
# the site, runs the tests and stops what it started; `bash run.sh start` serves the site until stopped.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
state="$here/.run"
site="$here/src"
pg_port="${POS_PG_PORT:-55432}"      # the port named in src/Web.config
web_port="${POS_WEB_PORT:-58080}"
fcgi_port="${POS_FCGI_PORT:-59000}"
export TMPDIR="$state/tmp"
mkdir -p "$TMPDIR"

install() {
    local need=()
    command -v mono >/dev/null || need+=(mono-complete)
    command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
    command -v nginx >/dev/null || need+=(nginx)
    ls /usr/lib/postgresql/*/bin/pg_ctl >/dev/null 2>&1 || need+=(postgresql)
    if [ ${#need[@]} -gt 0 ]; then
        apt-get update -q
        DEBIAN_FRONTEND=noninteractive apt-get install -y -q --no-install-recommends "${need[@]}"
    fi
}

build() {
    dotnet build "$site/POS.csproj" -nologo -v q
}

pg() { runuser -u postgres -- "$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)/$1" "${@:2}"; }
psql_pos() { psql -h 127.0.0.1 -p "$pg_port" -U postgres -v ON_ERROR_STOP=1 -q "$@"; }

start_db() {   # $1 = fresh: drop and load the database anew
    mkdir -p "$state/pg"
    chown postgres "$state/pg"
    [ -f "$state/pg/data/PG_VERSION" ] || pg initdb -D "$state/pg/data" -U postgres --auth=trust >/dev/null
    pg pg_ctl -D "$state/pg/data" -l "$state/pg/log" -w \
        -o "-p $pg_port -h 127.0.0.1 -k $state/pg" start >/dev/null
    if [ "${1:-}" = fresh ]; then psql_pos -d postgres -c "DROP DATABASE IF EXISTS pos"; fi
    if ! psql_pos -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname='pos'" | grep -q 1; then
        psql_pos -d postgres -c "CREATE DATABASE pos"
        psql_pos -d pos -f "$site/Database/pos.sql"
    fi
}

start_site() {
    mkdir -p "$state/nginx"
    cat > "$state/nginx.conf" <<CONF
user root;
daemon off;
pid $state/nginx.pid;
error_log $state/nginx-error.log;
events {}
http {
    access_log $state/nginx-access.log;
    client_body_temp_path $state/nginx/body;
    fastcgi_temp_path $state/nginx/fastcgi;
    proxy_temp_path $state/nginx/proxy;
    uwsgi_temp_path $state/nginx/uwsgi;
    scgi_temp_path $state/nginx/scgi;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$web_port;
        root $site;
        location / {
            fastcgi_pass 127.0.0.1:$fcgi_port;
            fastcgi_read_timeout 300s;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
    fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$fcgi_port" \
        > "$state/fastcgi.log" 2>&1 &
    echo $! > "$state/fastcgi.pid"
    nginx -c "$state/nginx.conf" > "$state/nginx.log" 2>&1 &
    for _ in $(seq 1 120); do
        curl -sf -o /dev/null "http://127.0.0.1:$web_port/Administrator/Login" && return 0
        sleep 1
    done
    echo "the site did not answer; see $state/fastcgi.log" >&2
    return 1
}

stop_all() {
    [ -f "$state/nginx.pid" ] && kill "$(cat "$state/nginx.pid")" 2>/dev/null || true
    [ -f "$state/fastcgi.pid" ] && kill "$(cat "$state/fastcgi.pid")" 2>/dev/null || true
    [ -f "$state/pg/data/postmaster.pid" ] && pg pg_ctl -D "$state/pg/data" -m fast stop >/dev/null 2>&1 || true
    rm -f "$state/nginx.pid" "$state/fastcgi.pid"
}

case "${1:-}" in
    test)
        install
        build
        trap stop_all EXIT
        stop_all
        start_db fresh
        start_site
        psql_pos -d pos -f "$here/tests/seed.sql"
        export POS_URL="http://127.0.0.1:$web_port"
        # Actions that serialize whole entities answer every path through the rows: their tests run first, on a fresh database.
        dotnet test "$here/tests/POS.Tests/POS.Tests.csproj" -nologo --filter "Database=fresh"
        dotnet test "$here/tests/POS.Tests/POS.Tests.csproj" -nologo --no-build --filter "Database!=fresh"
        ;;
    start)
        install
        build
        trap stop_all EXIT
        stop_all
        start_db
        start_site
        echo "POS is served at http://127.0.0.1:$web_port/ (Ctrl-C stops it)"
        wait
        ;;
    *)
        echo "usage: bash run.sh test | start" >&2
        exit 2
        ;;
esac
