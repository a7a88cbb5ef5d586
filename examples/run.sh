#!/usr/bin/env bash
# Runs the back office example: database "ga" ready, the example built and run under Mono.
set -e
cd "$(dirname "$0")/.."
bash scripts/db.sh ga
dotnet build examples/BackOffice -nologo -v q
mono examples/BackOffice/bin/Debug/net48/BackOffice.exe
