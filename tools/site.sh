#!/usr/bin/env bash
# The site on 127.0.0.1:${SITE_PORT:-8080}: nginx in front of fastcgi-mono-server4 (port
# SITE_PORT+1000), serving SITE_DIR (default GeneralDataService/site, given bin/ from the build,
# ExdButton's example page and the host framework's Xml.aspx), and the web server's admin page
# stand-in on localhost:7756 (SITE_ADMIN=0 leaves it out). The database files live in
# SQLSERVER_DATA (default: .data/ in the checkout); a missing database of web.config's catalog is
# created from the schema script.
#   tools/site.sh start | stop | run (run stays in front until Ctrl-C)
top=$(cd "$(dirname "$0")/.." && pwd)
site=${SITE_DIR:-$top/GeneralDataService/site}
export SQLSERVER_DATA=${SQLSERVER_DATA:-$top/.data} MONO_IOMAP=all SITE_PORT=${SITE_PORT:-8080}
fcgi=$((SITE_PORT+1000))
run=/tmp/backend-site-$SITE_PORT
stop() {
  [ -f $run/nginx.pid ] && nginx -p $run -c $run/nginx.conf -s stop 2>/dev/null
  pkill -f "fastcgi-mono-server4.exe.*$site" 2>/dev/null
  sleep 1
}
start() {
  stop
  mkdir -p $run "$SQLSERVER_DATA" "$site/bin"
  catalog=$(grep -o 'Initial Catalog=[^;]*' "$site/web.config" | cut -d= -f2)
  [ -f "$SQLSERVER_DATA/$catalog.db" ] || mono "$top/stubs/SqlServer/sqlcmd/bin/Debug/net48/sqlcmd.exe" -d "$catalog" -i "$top/GeneralDataService/database/magicwhs.sql" >/dev/null || return 1
  if [ -z "${SITE_DIR:-}" ]; then
    cp "$top"/ExdButton/bin/Debug/net48/*.dll "$site/bin/"
    cp "$top"/ExdButton/example/ExdButtonExample.aspx "$site/"
    cp "$top"/stubs/MagicControls/Xml.aspx "$site/"
  fi
  sed -e "s|@PORT@|$SITE_PORT|" -e "s|@FCGI@|$fcgi|" -e "s|@RUN@|$run|g" "$top/tools/nginx.conf" > $run/nginx.conf
  rm -f $run/admin*.conf
  [ "${SITE_ADMIN:-1}" = 1 ] && sed -e "s|@PORT@|$SITE_PORT|" "$top/stubs/WebServerAdmin/admin.conf" > $run/admin.conf
  fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi >$run/fastcgi.log 2>&1 &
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
