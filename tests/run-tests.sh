#!/bin/bash
# Builds the program and its tests and runs the tests, starting the local servers first.
set -e
cd "$(dirname "$0")/.."
bash tests/start-servers.sh
export MONO_IOMAP=all
xvfb-run -a dotnet test tests/SqlSpec.Tests/SqlSpec.Tests.csproj "$@"
