#!/bin/sh
# Stands in for: the product's AD LDS instance. Starts Debian's OpenLDAP slapd as a
# standalone server with its own config and data in a run folder, on 127.0.0.1, loaded with
# dalroto.schema and seed.ldif.in. Anonymous clients may read and write (what Mono's
# DirectoryEntry does without credentials); cn=admin,<partition> / ADLDS_ADMIN_PW binds too.
#
# Environment (all optional):
#   ADLDS_PORT       port to listen on (default: 50000, AD LDS's usual port, or a free port
#                    when 50000 is taken)
#   ADLDS_RUN_DIR    folder for config, data, pid and log (default: a new folder under /tmp)
#   ADLDS_PARTITION  partition DN (default DC=dalroto,DC=local)
#   ADLDS_CONFIG     a MainConfiguration.xml whose <ServerPort> is set to the port
#   ADLDS_MOBILE_URL the mobile print server's external URL (default: the web host's default,
#                    http://127.0.0.1:8080, where stubs/mobileprint answers)
# Prints ADLDS_PORT=... and ADLDS_RUN_DIR=... (eval-able); stop with stop.sh <run dir>.
set -e
HERE=$(cd "$(dirname "$0")" && pwd)
PARTITION=${ADLDS_PARTITION:-DC=dalroto,DC=local}
RUN=${ADLDS_RUN_DIR:-$(mktemp -d /tmp/adlds.XXXXXX)}
ADMIN_PW=${ADLDS_ADMIN_PW:-admin}
MOBILE_URL=${ADLDS_MOBILE_URL:-http://127.0.0.1:8080}
PORT=${ADLDS_PORT:-$(python3 -c '
import socket
s = socket.socket()
try:
    s.bind(("127.0.0.1", 50000))
except OSError:
    s.bind(("127.0.0.1", 0))
print(s.getsockname()[1])')}
SLAPD=${SLAPD:-/usr/sbin/slapd}
SLAPADD=${SLAPADD:-/usr/sbin/slapadd}

mkdir -p "$RUN/data"
rm -f "$RUN"/data/*
DC=$(echo "$PARTITION" | sed 's/^[Dd][Cc]=\([^,]*\).*/\1/')

cat > "$RUN/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $HERE/dalroto.schema
pidfile $RUN/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
sizelimit unlimited
allow bind_anon_cred update_anon
database mdb
suffix "$PARTITION"
rootdn "cn=admin,$PARTITION"
rootpw $ADMIN_PW
directory $RUN/data
maxsize 104857600
index objectClass eq
access to * by * write
CONF

RECENT=$(date -u -d '-5 days' +%Y%m%d%H%M%SZ)
OLD=$(date -u -d '-60 days' +%Y%m%d%H%M%SZ)
sed -e "s/@PARTITION@/$PARTITION/g" -e "s/@DC@/$DC/g" -e "s/@RECENT@/$RECENT/g" -e "s/@OLD@/$OLD/g" \
    -e "s|@MOBILE_URL@|$MOBILE_URL|g" \
    "$HERE/seed.ldif.in" > "$RUN/seed.ldif"
"$SLAPADD" -q -f "$RUN/slapd.conf" -l "$RUN/seed.ldif" > "$RUN/slapadd.log" 2>&1 \
    || { cat "$RUN/slapadd.log" >&2; exit 1; }

"$SLAPD" -f "$RUN/slapd.conf" -h "ldap://127.0.0.1:$PORT/" > "$RUN/slapd.log" 2>&1

i=0
until ldapsearch -x -H "ldap://127.0.0.1:$PORT" -b "$PARTITION" -s base '(objectClass=*)' dn > /dev/null 2>&1; do
    i=$((i + 1))
    if [ $i -gt 50 ]; then echo "slapd did not start, see $RUN/slapd.log" >&2; exit 1; fi
    sleep 0.1
done

if [ -n "$ADLDS_CONFIG" ] && [ -f "$ADLDS_CONFIG" ]; then
    sed -i "s|<ServerPort>[0-9]*</ServerPort>|<ServerPort>$PORT</ServerPort>|" "$ADLDS_CONFIG"
fi

echo "ADLDS_PORT=$PORT"
echo "ADLDS_RUN_DIR=$RUN"
