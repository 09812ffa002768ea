#!/usr/bin/env bash
# Stands in for: IIS hosting the product's web apps. Starts one fastcgi-mono-server4 (Mono's
# ASP.NET) serving every web app whose site folder (the part's src/, with bin/) is built, behind
# nginx on 127.0.0.1, plus the AD LDS stand-in (stubs/adlds) when it is there; first it puts the
# settings files the parts ship in App_Data where the code reads them (%ProgramData%\DalroTo\WebApps,
# which is /usr/share/DalroTo/WebApps under Mono), and leaves the machine as the product's installer
# would: the configured domain names (HKLM\SOFTWARE\DalroTo\CCS DomainNames = the AD LDS seed's
# domain, in Mono's registry) and the product's event logs with their sources (in Mono's local
# event log, <run dir>/eventlog). Windows sign-in is the stand-in of stubs/windows-signin, built
# here into <run dir>/lib.
#
#   start.sh [start]   (re)starts everything; prints WEBHOST_URL=... (and the AD LDS stand-in's lines)
#   start.sh stop      stops what it started
#
# Environment (all optional):
#   WEBHOST_PORT       nginx port (default 8080)
#   WEBHOST_FCGI_PORT  port between nginx and fastcgi-mono-server4 (default 9000)
#   WEBHOST_RUN_DIR    nginx config, pid and log files, event log, sign-in libraries
#                      (default <repo>/.run/webhost)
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
    for part in CCSREST CCSAdminFramework SolroTec CCSAdminReporting; do
        for f in MainConfiguration.xml tpscp.xml NLog.config Protocol.xml; do
            if [ -f "$ROOT/src/$part/App_Data/$f" ]; then
                cp "$ROOT/src/$part/App_Data/$f" "$SETTINGS/$f"
            fi
        done
    done
}

install_machine() { # what the installer sets up: the domain names and the event logs
    csharp -e 'Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DalroTo\CCS").SetValue(
        "DomainNames", new[] { "dalroto.local" }, Microsoft.Win32.RegistryValueKind.MultiString);'
    # Mono's local event log keeps a log as a folder holding a folder per source, the log's own
    # name among them (its EventLog.CreateEventSource refuses two logs that share the first eight
    # characters, as "Cyrarix ActiveSync Proxy" and "Cyrarix Server" do, so the folders are made
    # here as the installer makes the logs itself).
    local log
    for log in "CCS Management Console" "Cyrarix ActiveSync Proxy" "Cyrarix Server"; do
        mkdir -p "$RUN/eventlog/$log/$log"
    done
    log="$RUN/eventlog/CC Licensing Console"
    mkdir -p "$log/CC Licensing Console" "$log/CCSAdminReporting" "$log/CCSAdminUserManagement" \
        "$log/CCSAdminFramework" "$log/CCSCommon" "$log/CCSWebCore" "$log/CCSREST"
}

build_signin() { # the Windows sign-in stand-in (advapi32's LogonUser, kernel32's CloseHandle)
    mkdir -p "$RUN/lib"
    gcc -shared -fPIC -o "$RUN/lib/libadvapi32.so" "$ROOT/stubs/windows-signin/advapi32.c" -lcrypt
    gcc -shared -fPIC -o "$RUN/lib/libkernel32.so" "$ROOT/stubs/windows-signin/kernel32.c"
}

case "${1:-start}" in
    stop) stop; exit 0 ;;
esac
stop
mkdir -p "$RUN/eventlog" "$RUN/tmp"
install_settings
install_machine
build_signin

if [ -x "$ADLDS/start.sh" ]; then
    ADLDS_RUN_DIR=$RUN/adlds ADLDS_CONFIG=$SETTINGS/MainConfiguration.xml \
        ADLDS_MOBILE_URL=http://127.0.0.1:$PORT "$ADLDS/start.sh"
fi

apps=""
for app in /CCREST:CCSREST /fw:CCSAdminFramework /SolroTec:SolroTec /CCSAdminReporting:CCSAdminReporting; do
    site=$ROOT/src/${app#*:}
    if [ -d "$site/bin" ]; then
        apps="$apps,${app%%:*}:$site"
    fi
done
if [ -n "${WEBHOST_EXTRA_APPS:-}" ]; then
    apps="$apps,$WEBHOST_EXTRA_APPS"
fi
apps=${apps#,}
if [ -z "$apps" ]; then
    echo "no web app is built (no src/<app>/bin)" >&2
    exit 1
fi

# Mono finds advapi32.dll as libadvapi32.so on LD_LIBRARY_PATH; its own config maps kernel32.dll to
# the runtime itself, where the preloaded libkernel32.so's CloseHandle is found.
LD_LIBRARY_PATH=$RUN/lib LD_PRELOAD=$RUN/lib/libkernel32.so \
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
        include $ROOT/stubs/mobileprint/nginx.conf;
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
