#!/usr/bin/env bash
# Installs (when absent) and starts MariaDB on 127.0.0.1:3306 with the settings TestManager needs,
# and the user tm / tm that appSettings.json names.
set -euo pipefail
if ! command -v mysqld >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
cat > /etc/mysql/mariadb.conf.d/99-testmanager.cnf <<'CNF'
[mysqld]
lower_case_table_names=1
performance_schema=ON
max_connections=3000
bind-address=127.0.0.1
CNF
if ! mariadb-admin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mysqld_safe >/tmp/mysqld.log 2>&1 &)
  for _ in $(seq 1 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb -uroot <<'SQL'
CREATE USER IF NOT EXISTS 'tm'@'localhost' IDENTIFIED BY 'tm';
CREATE USER IF NOT EXISTS 'tm'@'127.0.0.1' IDENTIFIED BY 'tm';
GRANT ALL ON *.* TO 'tm'@'localhost' WITH GRANT OPTION;
GRANT ALL ON *.* TO 'tm'@'127.0.0.1' WITH GRANT OPTION;
FLUSH PRIVILEGES;
SQL
