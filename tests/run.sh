#!/usr/bin/env bash
# Builds the project and runs all its tests, on a fresh test database (PostgreSQL started).
set -e
cd "$(dirname "$0")/.."
bash scripts/db.sh ga_test --fresh
bash scripts/db.sh ga_fresh --fresh
dotnet build tests/Controllers.Tests -nologo -v q
bash scripts/serve.sh start stubs/ImageService 8091
trap 'bash scripts/serve.sh stop 8091; bash scripts/web.sh stop 8093' EXIT
# The web handlers answer through their host, called with POST as their front end does.
bash scripts/web.sh 8093 >/dev/null
curl -s -X POST -d 'userid=admin&password=wrong' http://127.0.0.1:8093/userinfo/Login | grep -q '"Result":false' \
    || { echo "web handlers: no answer through the host"; exit 1; }
out=$(mktemp)
status=0
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/Controllers.Tests/bin/Debug/net48/Controllers.Tests.dll > "$out" 2>&1 || status=$?
cat "$out"
sed -nE 's/.*Total: ([0-9]+), Errors: ([0-9]+), Failed: ([0-9]+), Skipped: ([0-9]+).*/\1 \2 \3 \4/p' "$out" \
    | { read -r total errors failed skipped; echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed"; }
rm -f "$out"
exit $status
