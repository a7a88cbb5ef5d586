#!/usr/bin/env bash
# Builds the project and runs all its tests, on a fresh test database (PostgreSQL started).
set -e
cd "$(dirname "$0")/.."
bash scripts/db.sh ga_test --fresh
bash scripts/db.sh ga_fresh --fresh
dotnet build tests/Controllers.Tests -nologo -v q
bash scripts/serve.sh start stubs/ImageService 8091
trap 'bash scripts/serve.sh stop 8091' EXIT
xvfb-run -a mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/Controllers.Tests/bin/Debug/net48/Controllers.Tests.dll
