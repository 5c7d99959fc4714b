#!/bin/bash
# Builds the library and runs its tests against a local MariaDB: the one command.
set -e
cd "$(dirname "$0")"
SUDO=""; [ "$(id -u)" = 0 ] || SUDO=sudo
need=""
command -v mono >/dev/null || need="$need mono-complete"
command -v mysqld >/dev/null || need="$need mariadb-server"
if [ -n "$need" ]; then
  $SUDO apt-get update -qq
  DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -qq $need
fi
if ! mysqladmin ping --silent 2>/dev/null; then
  $SUDO mkdir -p /run/mysqld && $SUDO chown mysql:mysql /run/mysqld
  ($SUDO mysqld_safe --user=mysql >/dev/null 2>&1 &)
  for i in $(seq 1 60); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
# the user of App.config's connection string; the tests make their own database from db/schema.sql
$SUDO mysql -e "CREATE USER IF NOT EXISTS 'dalmero'@'localhost' IDENTIFIED BY 'dalmero';
CREATE USER IF NOT EXISTS 'dalmero'@'127.0.0.1' IDENTIFIED BY 'dalmero';
GRANT ALL PRIVILEGES ON \`dalmero%\`.* TO 'dalmero'@'localhost';
GRANT ALL PRIVILEGES ON \`dalmero%\`.* TO 'dalmero'@'127.0.0.1';"
dotnet test tests/DALMERO.BLL.Tests/DALMERO.BLL.Tests.csproj "$@"
