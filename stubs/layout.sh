#!/bin/bash
# Lays out the installed product the plug-in expects (see README): bash stubs/layout.sh <product folder>
set -e
cd "$(dirname "$0")/.."
P="$1"; CORE="$P/CoreDll_Autodesk2018_24"; BIN=out/bin
mkdir -p "$CORE/config" "$P/Upgrade" "$P/Tool/Rsrc/Icon" "$P/Tool/Rsrc/Lang" "$P/Tool/Rsrc/Cuix" \
    "$P/Tool/Dll3rd/Managed/CalvoRio" "$P/Tool/Dll3rd/NuGet/DotNetFramework48" "$P/Tool/Func/Protect"
cp $BIN/Core/Core.dll "$CORE/"
cp 003_Core/config/* "$CORE/config/"
cp $BIN/CalvoRio/*.dll "$P/Tool/Dll3rd/Managed/CalvoRio/"
cp $BIN/Core/*.dll "$P/Tool/Dll3rd/NuGet/DotNetFramework48/" && rm "$P/Tool/Dll3rd/NuGet/DotNetFramework48/Core.dll"
for lang in zh-CHS en-US; do resgen 003_Core/Lang/VORTEX.Res.$lang.resx "$P/Tool/Rsrc/Lang/VORTEX.Res.$lang.resources" >/dev/null; done
for icon in logo login version lang readLas readPts readDxfPts xml xmls rotate up upSetHeight left front \
    ManualUpdateRefreshEvent confirmOne confirmAll project autoDrawLocal autoDrawCloud autoDim; do
    cp 003_Core/Resources/blank.png "$P/Tool/Rsrc/Icon/${icon}_RibBtn.png"; done
cp $BIN/Protected/protected.exe "$P/Tool/Func/Protect/"
cp 005_ExtLib/Tool/Rsrc/Cuix/*.cuix "$P/Tool/Rsrc/Cuix/"
mkdir -p "$P/ExtLib" && cp -r $BIN/ExtLib/* "$P/ExtLib/"
# native stand-ins (stubs/native, built into out/native) where Core.dll's DllImports point, mapped by Core.dll.config
NM="$P/Tool/Dll3rd/NotManaged"; mkdir -p "$NM/Liblas" "$NM/Pdal" "$NM/Rotate" "$NM/Slice" "$P/Tool/Func/PTS2CAD"
cp out/native/liblas_c.so "$NM/Liblas/"; cp out/native/libEncapPdal.so "$NM/Pdal/"; cp out/native/libLineDetector.so "$NM/Rotate/"
cp out/native/libPcdSeg.so "$NM/Slice/"; cp out/native/libMVS.so "$P/Tool/Func/PTS2CAD/"
cp 003_Core/Core.dll.config "$CORE/"
mkdir -p "$P/Tool/Func/dist" && cp $BIN/FloorPlan/floor_plan.exe "$P/Tool/Func/dist/"
