#!/bin/bash
# Starts the local PostgreSQL and MariaDB that the tests use, when they aren't running,
# and makes the test login sqlspec/sqlspec on both. Run as root (or with sudo rights).
set -e

if ! pg_lsclusters -h | awk '{print $4}' | grep -q online; then
    cluster=$(pg_lsclusters -h | awk 'NR==1{print $1" "$2}')
    if [ -z "$cluster" ]; then
        pg_createcluster 15 main >/dev/null 2>&1 || pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main
        cluster=$(pg_lsclusters -h | awk 'NR==1{print $1" "$2}')
    fi
    pg_ctlcluster $cluster start
fi
for i in $(seq 1 30); do
    su postgres -c "psql -qtAc 'select 1'" >/dev/null 2>&1 && break
    sleep 1
done
su postgres -c "psql -qtAc \"select 1 from pg_roles where rolname='sqlspec'\"" | grep -q 1 ||
    su postgres -c "psql -qc \"create role sqlspec login superuser password 'sqlspec'\""

if ! mysqladmin ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    (mysqld_safe --user=mysql >/dev/null 2>&1 &)
    for i in $(seq 1 60); do
        mysqladmin ping >/dev/null 2>&1 && break
        sleep 1
    done
fi
mysql -e "CREATE USER IF NOT EXISTS 'sqlspec'@'localhost' IDENTIFIED BY 'sqlspec'; CREATE USER IF NOT EXISTS 'sqlspec'@'127.0.0.1' IDENTIFIED BY 'sqlspec'; GRANT ALL ON *.* TO 'sqlspec'@'localhost' WITH GRANT OPTION; GRANT ALL ON *.* TO 'sqlspec'@'127.0.0.1' WITH GRANT OPTION; FLUSH PRIVILEGES;"
