#!/usr/bin/env bash
# Makes sure a local MariaDB (Debian's mariadb-server) runs with the user telrotor/telrotor, then
# recreates, empty, each database named as an argument.
set -euo pipefail
sudo=""
[ "$(id -u)" = 0 ] || sudo="sudo"
if ! command -v mariadbd >/dev/null 2>&1; then
    $sudo apt-get update -qq
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y -qq mariadb-server >/dev/null
fi
if ! $sudo mariadb-admin ping --silent >/dev/null 2>&1; then
    $sudo mkdir -p /run/mysqld
    $sudo chown mysql:mysql /run/mysqld
    $sudo sh -c 'mysqld_safe --user=mysql >/tmp/mariadb.log 2>&1 &'
    for _ in $(seq 1 60); do
        $sudo mariadb-admin ping --silent >/dev/null 2>&1 && break
        sleep 1
    done
fi
$sudo mariadb -e "CREATE USER IF NOT EXISTS 'telrotor'@'localhost' IDENTIFIED BY 'telrotor';
    CREATE USER IF NOT EXISTS 'telrotor'@'127.0.0.1' IDENTIFIED BY 'telrotor';
    GRANT ALL ON *.* TO 'telrotor'@'localhost'; GRANT ALL ON *.* TO 'telrotor'@'127.0.0.1';"
for db in "$@"; do
    $sudo mariadb -e "DROP DATABASE IF EXISTS \`$db\`; CREATE DATABASE \`$db\`;"
done
