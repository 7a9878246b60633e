#!/usr/bin/env bash
# Builds the solution and runs every test under Mono (dialogs need a display: xvfb-run -a bash test.sh).
set -e
cd "$(dirname "$0")"
dotnet build LorleMex.slnx -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
mono "$runner" tests/LorleMex.Tests/bin/Debug/net48/LorleMex.Tests.dll -noshadow "$@"
