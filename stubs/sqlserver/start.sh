#!/usr/bin/env bash
# Stand-in for SQL Server: starts MariaDB in MSSQL mode on 127.0.0.1:3306 (data in a scratch
# folder) unless a server already answers there, then creates a fresh database and the apps' user,
# and loads compat.sql and the library's own objects in src/Sql/.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/../.." && pwd)
dir=${HCUTILITY_DB_DIR:-/tmp/hcutility-mariadb}
db=${HCUTILITY_DB:-hcutility}
sock="$dir/mysqld.sock"

if ! mariadb-admin --no-defaults --protocol=tcp --host=127.0.0.1 --port=3306 ping >/dev/null 2>&1; then
    mkdir -p "$dir"
    if [ ! -d "$dir/data/mysql" ]; then
        mariadb-install-db --no-defaults --user=root --datadir="$dir/data" >"$dir/install.log" 2>&1
    fi
    setsid mariadbd --no-defaults --user=root --datadir="$dir/data" --socket="$sock" \
        --bind-address=127.0.0.1 --port=3306 --sql-mode=MSSQL --log-error="$dir/error.log" \
        </dev/null >/dev/null 2>&1 &
    for _ in $(seq 60); do
        mariadb-admin --no-defaults --socket="$sock" ping >/dev/null 2>&1 && break
        sleep 1
    done
fi

# Our own server is reached through its socket, one that already answered through the default one.
client=(mariadb --no-defaults -uroot)
[ -S "$sock" ] && client+=(--socket="$sock")
"${client[@]}" <<SQL
SET GLOBAL sql_mode = 'MSSQL';
DROP DATABASE IF EXISTS $db;
CREATE DATABASE $db;
CREATE USER IF NOT EXISTS 'hcutility'@'%' IDENTIFIED BY 'hcutility';
CREATE USER IF NOT EXISTS 'hcutility'@'localhost' IDENTIFIED BY 'hcutility';
GRANT ALL PRIVILEGES ON *.* TO 'hcutility'@'%';
GRANT ALL PRIVILEGES ON *.* TO 'hcutility'@'localhost';
SQL
for f in "$here/compat.sql" "$root"/src/Sql/*.sql; do
    "${client[@]}" --init-command="SET sql_mode = 'MSSQL'" "$db" <"$f"
done
echo "database $db ready on 127.0.0.1:3306"
