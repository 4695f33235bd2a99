#!/usr/bin/env bash
# Starts one of the programs (after setup and a build):
#   ./run.sh print REPORT.xml|URL                    RemotePrint's example host
#   ./run.sh export REPORT.xml OUT.xls               XmltoExcel.OutputExcel(XmlDocument, file)
#   ./run.sh export-table DATASET.xml TITLE OUT.xls  XmltoExcel.OutputExcel(DataTable, title, file)
#   ./run.sh site                                    the site with DataService.asmx, until Ctrl-C
#   ./run.sh stop                                    stops a site started in the background
#   ./run.sh sqlcmd -d DATABASE (-i FILE | -Q QUERY) the SQL Server stand-in's client
#   ./run.sh install AppLocation=/path/ AppID=3 SoftName=.. SrcDir=/path/ [Cust..=..]  the setup (starts the site if it is not up)
#   ./run.sh uninstall AppLocation=/path/ SoftName=..
cd "$(dirname "$0")" || exit 1
source tools/setup.sh || exit 1
dotnet build Backend.slnx -nologo -v:q >/dev/null || exit 1
cmd=$1; shift
case "$cmd" in
  print) case "$1" in http://*|https://*) report=$1 ;; *) report=$(realpath "$1") ;; esac
    exec mono RemotePrint/example/bin/Debug/net48/RemotePrintExample.exe "$report" ;;
  export|export-table) exec mono RemotePrint/example/bin/Debug/net48/RemotePrintExample.exe "$cmd" "$@" ;;
  site) exec tools/site.sh run ;;
  stop) exec tools/site.sh stop ;;
  sqlcmd) export SQLSERVER_DATA=${SQLSERVER_DATA:-$PWD/.data}; exec mono stubs/SqlServer/sqlcmd/bin/Debug/net48/sqlcmd.exe "$@" ;;
  install) curl -sf http://localhost:7756/ApplicationDetails.aspx >/dev/null || tools/site.sh start || exit 1
    export SQLSERVER_DATA=${SQLSERVER_DATA:-$PWD/.data}; exec mono dornefen/example/bin/Debug/net48/SetupHost.exe install "$@" ;;
  uninstall) exec mono dornefen/example/bin/Debug/net48/SetupHost.exe uninstall "$@" ;;
  *) sed -n '2,10p' "$0"; exit 2 ;;
esac
