#!/usr/bin/env bash
# Builds the library, the stand-ins and the tests, then runs the tests under Mono.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
dotnet build "$here/tests/ELVOZA.Tests.csproj" -nologo -v q -clp:ErrorsOnly
export MONO_URI_DOTNETRELATIVEORABSOLUTE=true
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  "$here/tests/bin/Debug/net48/ELVOZA.Tests.dll" "$@"
