#!/bin/bash
# Builds the program and its tests and runs the tests, starting the local servers first.
set -e
cd "$(dirname "$0")/.."
bash tests/start-servers.sh
export MONO_IOMAP=all
# The display takes clients without a cookie (-ac), so the wizard's tests don't depend on xauth's cookie;
# the X server's own messages are shown only when the tests fail.
xlog=$(mktemp)
xvfb-run -a -e "$xlog" -s "-ac -screen 0 1280x1024x24" \
    dotnet test tests/SqlSpec.Tests/SqlSpec.Tests.csproj "$@" || { rc=$?; cat "$xlog" >&2; exit $rc; }
