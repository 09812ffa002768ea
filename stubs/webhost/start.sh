#!/usr/bin/env bash
# Stands in for: IIS hosting the product's web apps. Starts one fastcgi-mono-server4 (Mono's
# ASP.NET) serving every web app whose site folder (the part's src/, with bin/) is built, behind
# nginx on 127.0.0.1, plus the AD LDS stand-in (stubs/adlds) when it is there; first it puts the
# settings files the parts ship in App_Data where the code reads them (%ProgramData%\DalroTo\WebApps,
# which is /usr/share/DalroTo/WebApps under Mono).
#
#   start.sh [start]   (re)starts everything; prints WEBHOST_URL=... (and the AD LDS stand-in's lines)
#   start.sh stop      stops what it started
#   start.sh settings  only puts the settings files in place
#
# Environment (all optional):
#   WEBHOST_PORT       nginx port (default 8080)
#   WEBHOST_FCGI_PORT  port between nginx and fastcgi-mono-server4 (default 9000)
#   WEBHOST_RUN_DIR    nginx config, pid and log files, event log (default <repo>/.run/webhost)
#   WEBHOST_EXTRA_APPS more "/vpath:/site/folder" pairs, comma separated
#   WEBHOST_SETTINGS   the settings folder (default /usr/share/DalroTo/WebApps)
set -euo pipefail
HERE=$(cd "$(dirname "$0")" && pwd)
ROOT=$(cd "$HERE/../.." && pwd)
PORT=${WEBHOST_PORT:-8080}
FCGI_PORT=${WEBHOST_FCGI_PORT:-9000}
RUN=${WEBHOST_RUN_DIR:-$ROOT/.run/webhost}
SETTINGS=${WEBHOST_SETTINGS:-/usr/share/DalroTo/WebApps}
ADLDS=$ROOT/stubs/adlds

stop_pid() { # pid file: stops that process and waits for it to end
    [ -f "$1" ] || return 0
    local pid
    pid=$(cat "$1")
    kill "$pid" 2> /dev/null || true
    for _ in $(seq 50); do kill -0 "$pid" 2> /dev/null || break; sleep 0.1; done
    kill -9 "$pid" 2> /dev/null || true
    rm -f "$1"
}

stop() {
    stop_pid "$RUN/nginx.pid"
    stop_pid "$RUN/fastcgi.pid"
    if [ -f "$RUN/adlds/slapd.pid" ] && [ -x "$ADLDS/stop.sh" ]; then
        "$ADLDS/stop.sh" "$RUN/adlds" || true
        rm -f "$RUN/adlds/slapd.pid"
    fi
}

wait_for() { # what, command...
    local what=$1; shift
    for _ in $(seq 100); do "$@" > /dev/null 2>&1 && return 0; sleep 0.2; done
    echo "$what did not start, see $RUN" >&2
    exit 1
}

install_settings() { # the settings files, as the parts ship them
    mkdir -p "$SETTINGS"
    for part in 002_CCSREST 004_CCSAdminFramework 001_SolroTec 006_CCSAdminReporting; do
        for f in MainConfiguration.xml tpscp.xml NLog.config Protocol.xml; do
            if [ -f "$ROOT/$part/src/App_Data/$f" ]; then
                cp "$ROOT/$part/src/App_Data/$f" "$SETTINGS/$f"
            fi
        done
    done
}

case "${1:-start}" in
    stop) stop; exit 0 ;;
    settings) install_settings; exit 0 ;;
esac
stop
mkdir -p "$RUN/eventlog" "$RUN/tmp"
install_settings

if [ -x "$ADLDS/start.sh" ]; then
    ADLDS_RUN_DIR=$RUN/adlds ADLDS_CONFIG=$SETTINGS/MainConfiguration.xml "$ADLDS/start.sh"
fi

apps=""
for app in /CCREST:002_CCSREST /fw:004_CCSAdminFramework /SolroTec:001_SolroTec /CCSAdminReporting:006_CCSAdminReporting; do
    site=$ROOT/${app#*:}/src
    if [ -d "$site/bin" ]; then
        apps="$apps,${app%%:*}:$site"
    fi
done
if [ -n "${WEBHOST_EXTRA_APPS:-}" ]; then
    apps="$apps,$WEBHOST_EXTRA_APPS"
fi
apps=${apps#,}
if [ -z "$apps" ]; then
    echo "no web app is built (no <part>/src/bin)" >&2
    exit 1
fi

MONO_IOMAP=all MONO_EVENTLOG_TYPE=local:$RUN/eventlog setsid fastcgi-mono-server4 \
    --socket=tcp:127.0.0.1:"$FCGI_PORT" --applications="$apps" \
    --logfile="$RUN/fastcgi.log" --loglevels=Standard < /dev/null > "$RUN/fastcgi.out" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
wait_for fastcgi-mono-server4 bash -c "echo > /dev/tcp/127.0.0.1/$FCGI_PORT"

cat > "$RUN/nginx.conf" <<CONF
$(if [ "$(id -u)" = 0 ]; then echo "user root;"; fi)
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/tmp/body;
    fastcgi_temp_path $RUN/tmp/fastcgi;
    proxy_temp_path $RUN/tmp/proxy;
    client_max_body_size 100m;
    server {
        listen 127.0.0.1:$PORT;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_read_timeout 600s;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
CONF
nginx -e "$RUN/nginx-error.log" -p "$RUN" -c "$RUN/nginx.conf"
wait_for nginx test -s "$RUN/nginx.pid"

echo "WEBHOST_URL=http://127.0.0.1:$PORT"
