#!/usr/bin/env bash
# Builds the solution and runs every test under Mono (dialogs need a display: xvfb-run -a bash test.sh).
set -e
cd "$(dirname "$0")"
dotnet build LorleMex.slnx -nologo -v q
# The tests lay out their SoftHSM2 cards here (stubs/softhsm-card.sh); its lib/ holds the driver names.
export LORLEMEX_TEST_CARD="${TMPDIR:-/tmp}/lorlemex-test-card"
rm -rf "$LORLEMEX_TEST_CARD" && mkdir -p "$LORLEMEX_TEST_CARD/lib"
export LD_LIBRARY_PATH="$LORLEMEX_TEST_CARD/lib${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
# MONO_IOMAP=all lets Mono open the Windows paths the control builds (tmp\name).
MONO_IOMAP=all mono "$runner" tests/LorleMex.Tests/bin/Debug/net48/LorleMex.Tests.dll -noshadow "$@"
