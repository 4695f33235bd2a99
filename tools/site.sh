#!/usr/bin/env bash
# The site on 127.0.0.1:${SITE_PORT:-8080}: nginx in front of fastcgi-mono-server4 (port 9000),
# serving 002_GeneralDataService/site with bin/ from the build and ExdButton's example page. The database files live in
# SQLSERVER_DATA (default: .data/ in the checkout); a missing magicwhs database is created from
# the schema script.  tools/site.sh start | stop | run (run stays in front until Ctrl-C)
top=$(cd "$(dirname "$0")/.." && pwd)
site=$top/002_GeneralDataService/site
export SQLSERVER_DATA=${SQLSERVER_DATA:-$top/.data} MONO_IOMAP=all SITE_PORT=${SITE_PORT:-8080}
run=/tmp/backend-site
stop() {
  [ -f $run/nginx.pid ] && nginx -p $run -c $run/nginx.conf -s stop 2>/dev/null
  pkill -f "fastcgi-mono-server4.exe.*$site" 2>/dev/null
  sleep 1
}
start() {
  stop
  mkdir -p $run "$SQLSERVER_DATA" "$site/bin"
  [ -f "$SQLSERVER_DATA/magicwhs.db" ] || mono "$top/stubs/SqlServer/sqlcmd/bin/Debug/net48/sqlcmd.exe" -d magicwhs -i "$top/002_GeneralDataService/database/magicwhs.sql" >/dev/null || return 1
  cp "$top"/001_ExdButton/bin/Debug/net48/*.dll "$site/bin/"
  cp "$top"/001_ExdButton/example/ExdButtonExample.aspx "$site/"
  sed -e "s|@PORT@|$SITE_PORT|" -e "s|@RUN@|$run|g" "$top/tools/nginx.conf" > $run/nginx.conf
  fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9000 >$run/fastcgi.log 2>&1 &
  nginx -p $run -c $run/nginx.conf || return 1
  for i in $(seq 60); do curl -sf "http://127.0.0.1:$SITE_PORT/DataService.asmx" >/dev/null && return 0; sleep 1; done
  echo "site did not answer; see $run/fastcgi.log" >&2; return 1
}
case "$1" in
  start) start ;;
  stop) stop ;;
  run) start || exit 1; echo "site on http://127.0.0.1:$SITE_PORT/ (Ctrl-C ends it)"; trap 'stop; exit 0' INT TERM; while sleep 3600; do :; done ;;
  *) echo "usage: tools/site.sh start|stop|run"; exit 2 ;;
esac
