#!/usr/bin/env bash
# Starts (db.sh start) or stops (db.sh stop) the stand-in for Cityworks' Oracle database: a MariaDB
# server of this checkout's own, on 127.0.0.1:3307, data in .run/mariadb, with the schemas created.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run="$root/.run"; data="$run/mariadb"; sock="$run/mariadb.sock"
mkdir -p "$run"
case "${1:-start}" in
start)
  if [ ! -d "$data/mysql" ]; then
    mariadb-install-db --user=root --datadir="$data" --auth-root-authentication-method=socket >/dev/null
  fi
  mariadbd --user=root --datadir="$data" --socket="$sock" --port=3307 --bind-address=127.0.0.1 \
    --lower_case_table_names=1 --pid-file="$run/mariadb.pid" --log-error="$run/mariadb.err" >/dev/null 2>&1 &
  for _ in $(seq 60); do mariadb-admin --socket="$sock" ping >/dev/null 2>&1 && break; sleep 0.5; done
  mariadb --socket="$sock" <<SQL
SOURCE $root/stubs/azteca.sql;
SOURCE $root/src/CityWorksService/CW_RCA.sql;
CREATE USER IF NOT EXISTS 'cwservice'@'127.0.0.1' IDENTIFIED BY 'cwservice';
CREATE USER IF NOT EXISTS 'cwservice'@'localhost' IDENTIFIED BY 'cwservice';
GRANT ALL ON azteca.* TO 'cwservice'@'127.0.0.1';
GRANT ALL ON cwrca.* TO 'cwservice'@'127.0.0.1';
GRANT ALL ON azteca.* TO 'cwservice'@'localhost';
GRANT ALL ON cwrca.* TO 'cwservice'@'localhost';
SQL
  ;;
stop)
  mariadb-admin --socket="$sock" shutdown 2>/dev/null || true
  ;;
esac
