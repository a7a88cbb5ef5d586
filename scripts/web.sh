#!/usr/bin/env bash
# Starts the web handlers: database "ga" ready, the library built into web/bin, and the web root
# served by Mono's fastcgi server behind nginx on http://127.0.0.1:${1:-8080}/ ("stop" ends it).
set -e
cd "$(dirname "$0")/.."
port=${1:-8080}
if [ "$1" = stop ]; then exec bash scripts/serve.sh stop "${2:-8080}"; fi
bash scripts/db.sh ga
dotnet build src/Controllers.csproj -nologo -v q -o web/bin
bash scripts/serve.sh start web "$port"
echo "web handlers on http://127.0.0.1:$port/ (user admin, password 123456)"
