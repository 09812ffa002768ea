#!/usr/bin/env bash
# Stands in for: a Windows account and its local groups, for the sign-in stand-in (advapi32.c).
# Creates the local Linux account USER (when missing), sets its PASSWORD, and adds it to each
# GROUP, a Linux group of exactly that name: Windows' group names may hold spaces, which groupadd
# refuses, so a missing group's line is written to /etc/group here. Needs root.
#
#   add-user.sh USER PASSWORD GROUP...
#   e.g. add-user.sh admin secret "dalroto configuration admins"
set -euo pipefail
if [ $# -lt 2 ]; then
    echo "usage: $0 USER PASSWORD GROUP..." >&2
    exit 2
fi
user=$1 password=$2
shift 2
id "$user" > /dev/null 2>&1 || useradd -M -s /usr/sbin/nologin "$user"
echo "$user:$password" | chpasswd
for group in "$@"; do
    if ! grep -q "^$group:" /etc/group; then
        gid=$(awk -F: '$3 >= 1000 && $3 < 60000 && $3 > max { max = $3 } END { print (max < 1000 ? 1000 : max + 1) }' /etc/group)
        echo "$group:x:$gid:" >> /etc/group
    fi
    awk -F: -v OFS=: -v g="$group" -v u="$user" '
        $1 == g { n = split($4, m, ","); for (i = 1; i <= n; i++) if (m[i] == u) { print; next }
                  $4 = ($4 == "" ? u : $4 "," u) }
        { print }' /etc/group > /etc/group.new
    cat /etc/group.new > /etc/group
    rm -f /etc/group.new
done
