#!/usr/bin/env bash
# Installs what is missing, starts the services the tests need, builds everything, runs all tests.
cd "$(dirname "$0")" || exit 1
source tools/setup.sh || exit 1
dotnet build Backend.slnx -nologo -v:q || exit 1
# the databases and the registry (LocalMachine) of this run, new each time
export SQLSERVER_DATA=/tmp/backend-tests/data MONO_REGISTRY_PATH=/tmp/backend-tests/registry
rm -rf /tmp/backend-tests && tools/site.sh start || exit 1
cd tests/bin/Debug/net48 || exit 1
timeout 900 mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe Tests.dll -noshadow | tee /tmp/xunit.out
status=${PIPESTATUS[0]}
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/xunit.out |
  while read -r t e f s; do echo "tests: $((t-e-f-s)) passed, $((e+f)) failed, $s skipped"; done
exit $status
