#!/usr/bin/env bash
# The start: builds the editor, starts the services it talks to, runs it, and stops the services
# when it ends. Type `help` at its prompt for the actions.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build start/Start.csproj -v q -nologo
bash stubs/server/services.sh start
trap 'bash stubs/server/services.sh stop' EXIT
dotnet start/bin/Debug/net10.0/Start.dll "$@"
