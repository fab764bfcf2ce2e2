#!/bin/bash
# Builds every part, lays out the installed product under out/VORTEX (and a copy for the tests under
# out/TestVORTEX), then runs the tests. Usage: bash build.sh [--no-test]
set -e
cd "$(dirname "$0")"
dotnet build VORTEX.sln -c Release -nologo -v q -clp:ErrorsOnly
make -s -C stubs/native OUT="$PWD/out/native"
for product in out/VORTEX out/TestVORTEX; do bash stubs/layout.sh "$product"; done
[ "$1" = "--no-test" ] && exit 0
xvfb-run -a mono "$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    out/TestVORTEX/CoreDll_Autodesk2018_24/Tests.dll -noshadow -parallel none
