#!/usr/bin/env bash
# Starts one of the programs (after setup and a build):
#   ./run.sh print REPORT.xml                        RemotePrint's example host
#   ./run.sh export REPORT.xml OUT.xls               XmltoExcel.OutputExcel(XmlDocument, file)
#   ./run.sh export-table DATASET.xml TITLE OUT.xls  XmltoExcel.OutputExcel(DataTable, title, file)
cd "$(dirname "$0")" || exit 1
source tools/setup.sh || exit 1
dotnet build Backend.slnx -nologo -v:q >/dev/null || exit 1
cmd=$1; shift
case "$cmd" in
  print) exec mono 004_RemotePrint/example/bin/Debug/net48/RemotePrintExample.exe "$(realpath "$1")" ;;
  export|export-table) exec mono 004_RemotePrint/example/bin/Debug/net48/RemotePrintExample.exe "$cmd" "$@" ;;
  *) sed -n '2,6p' "$0"; exit 2 ;;
esac
