#!/bin/sh
# Stands in for: stopping the product's AD LDS instance. Stops the slapd that start.sh
# started in the given run folder (default $ADLDS_RUN_DIR) by its pid file.
RUN=${1:-$ADLDS_RUN_DIR}
[ -n "$RUN" ] && [ -f "$RUN/slapd.pid" ] || { echo "no slapd.pid in '$RUN'" >&2; exit 1; }
kill "$(cat "$RUN/slapd.pid")"
