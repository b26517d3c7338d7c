#!/usr/bin/env bash
# Installs what the page needs on Debian, starts MariaDB, creates the database "inventory" and its user,
# loads db/schema.sql, builds src/, and serves src/ with fastcgi-mono-server4 behind nginx on
# http://127.0.0.1:8080/. The host and nginx run in the background; their logs go to run/.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD

if ! command -v fastcgi-mono-server4 >/dev/null || ! command -v mcs >/dev/null || ! command -v nginx >/dev/null || ! command -v mariadb >/dev/null; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-fastcgi-server4 nginx mariadb-server
fi

mkdir -p run/tmp
mariadb-admin ping >/dev/null 2>&1 || service mariadb start >run/mariadb.log 2>&1 </dev/null
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS inventory CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'inventory'@'127.0.0.1' IDENTIFIED VIA mysql_native_password USING PASSWORD('inventory');
CREATE USER IF NOT EXISTS 'inventory'@'localhost' IDENTIFIED VIA mysql_native_password USING PASSWORD('inventory');
GRANT ALL ON inventory.* TO 'inventory'@'127.0.0.1';
GRANT ALL ON inventory.* TO 'inventory'@'localhost';
SQL
mariadb inventory < db/schema.sql

# stop an earlier host before the build: a rebuild under a running host recycles it
[ -f run/nginx.pid ] && kill "$(cat run/nginx.pid)" 2>/dev/null || true
pkill -f 'fastcgi-mono-server4.exe' 2>/dev/null || true
dotnet build src/WebInventory.csproj -nologo -v q

(cd src && TMPDIR=$root/run/tmp exec fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000) >run/fastcgi.log 2>&1 </dev/null &
nginx -c "$root/deploy/nginx.conf" -p "$root/" >run/nginx-start.log 2>&1 </dev/null &

url="http://127.0.0.1:8080/Inventory/DataXML/AdjustDocumentDataXML.aspx"
for i in $(seq 1 60); do
	if curl -sf "$url?action=loadDataJson&adjType=add&staffRole=1&staffId=1&langId=2&inv=1&documentId=0" >/dev/null; then
		echo "serving $url"
		exit 0
	fi
	sleep 1
done
echo "the page did not answer; see run/" >&2
exit 1
