#!/bin/bash
# Starts the host example with the plug-in, as AutoCAD loads it: bash stubs/AcadHost/acad.sh [product folder] [more plug-ins]
# Mono, unlike .NET Framework, loads the types of a class's fields when it compiles a method that uses the class, so
# AppLoader.Initialize needs Newtonsoft.Json and CalvoRio before its own AssemblyResolve handler is registered:
# the product's managed library folders go on MONO_PATH. stubs/Msiexec goes on PATH: Process.Start finds the msiexec
# stand-in there when UpgradeForm starts "msiexec".
cd "$(dirname "$0")/../.."
P="$(realpath "${1:-out/VORTEX}")"; shift
export MONO_PATH="$P/Tool/Dll3rd/Managed/CalvoRio:$P/Tool/Dll3rd/NuGet/DotNetFramework48"
export PATH="$PWD/stubs/Msiexec:$PATH"
exec xvfb-run -a -s "-screen 0 1920x1080x24" mono out/bin/AcadHost/AcadHost.exe "$P/CoreDll_Autodesk2018_24/Core.dll" "$@"
