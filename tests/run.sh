#!/usr/bin/env bash
# Builds everything, starts the services the tests talk to, runs the tests, stops the services.
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/server/services.sh start
trap 'bash stubs/server/services.sh stop' EXIT
dotnet test tests/Editor.Tests.csproj "$@"
