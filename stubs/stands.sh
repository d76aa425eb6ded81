#!/usr/bin/env bash
# Starts (stands.sh start) or stops (stands.sh stop) every stand-in; stands.sh seed loads the demo data the service and its tests talk to,
# on loopback: MariaDB for the Oracle database (db.sh), the Cityworks stand-in (cityworks.js, :8181),
# the patrol portal stand-in (portal.js, :8182, state in .run/portal.json, seeded from portal-seed.json
# when missing) and s3rver as the S3 store (http://s3.test:4568, bucket patrol-attachments).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
run="$here/../.run"
mkdir -p "$run"
stop_pid() { [ -f "$run/$1.pid" ] && kill "$(cat "$run/$1.pid")" 2>/dev/null || true; rm -f "$run/$1.pid"; }
case "${1:-start}" in
start)
  [ -d "$here/node_modules" ] || (cd "$here" && npm install --no-audit --no-fund --silent)
  # The AWS SDK addresses the bucket as <bucket>.<host>: both names lead to this machine.
  grep -q ' s3.test ' /etc/hosts || echo '127.0.0.1 s3.test patrol-attachments.s3.test ' >> /etc/hosts
  "$here/db.sh" start
  mkdir -p /tmp/cityworks-stub/attachments "$run/s3"
  [ -f "$run/portal.json" ] || cp "$here/portal-seed.json" "$run/portal.json"
  node "$here/cityworks.js" 8181 /tmp/cityworks-stub/attachments > "$run/cityworks.log" 2>&1 & echo $! > "$run/cityworks.pid"
  node "$here/portal.js" 8182 "$run/portal.json" 'serviceuser|portal-secret' "$here/images" > "$run/portal.log" 2>&1 & echo $! > "$run/portal.pid"
  node "$here/s3.js" 4568 "$run/s3" test patrol-attachments > "$run/s3rver.log" 2>&1 & echo $! > "$run/s3rver.pid"
  for p in 8181 8182 4568; do
    for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/$p) 2>/dev/null && break; sleep 0.2; done
  done
  ;;
seed)
  mariadb --socket="$run/mariadb.sock" < "$here/azteca-seed.sql"
  mkdir -p /tmp/cityworks-stub/attachments/4001
  cp "$here/images/pothole.png" "/tmp/cityworks-stub/attachments/4001/resident photo.png"
  cp "$here/portal-seed.json" "$run/portal.json"
  ;;
stop)
  stop_pid cityworks; stop_pid portal; stop_pid s3rver
  "$here/db.sh" stop
  ;;
esac
