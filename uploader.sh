#!/usr/bin/env bash
# Builds both programs and the NN3 stand-in, then, as the first word says:
#   test        runs all tests under Mono and Xvfb
#   start       lays out the device's folders and starts IUploader_MFD.exe as the device does
#   controller  lays out the same folders and starts DllController_MFD.exe alone
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
out=$root/build
uploader="/Hard Disk/Bradezo int/DATA/uploader"

# Backslash paths of the device, the fonts, the products that answer, and the NN3 stand-in.
export MONO_IOMAP=all
export FONTCONFIG_FILE=$root/stubs/fonts.conf
export NN3_PRODUCTS=${NN3_PRODUCTS-$root/stubs/products.txt}
export LD_LIBRARY_PATH=$uploader:$out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}

gui() {  # mono, under xvfb-run where no DISPLAY is set
	if [ -n "${DISPLAY:-}" ]; then mono "$@"; else xvfb-run -a -s "-screen 0 800x600x24" mono "$@"; fi
}

mkdir -p "$out"
cc -shared -fPIC -o "$out/libNN3Dll.so" stubs/NN3Dll.c
case "${1:-}" in
test)
	dotnet build tests/UploaderTests.csproj -o "$out" -nologo -v q
	status=0
	gui "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" "$out/UploaderTests.dll" -xml "$out/TestResults.xml" || status=$?
	sed -n '/<assembly /s/.* passed="\([0-9]*\)" failed="\([0-9]*\)" skipped="\([0-9]*\)".*/\1 passed, \2 failed, \3 skipped/p' "$out/TestResults.xml"
	exit $status
	;;
start|controller)
	dotnet build DllController -o "$out" -nologo -v q
	dotnet build IUploader_MFD -o "$out" -nologo -v q
	rm -rf "$uploader"
	mkdir -p "$uploader" /Windows
	cp -r stubs/uploader/. "$out/DllController_MFD.exe" "$out/libNN3Dll.so" "$uploader/"
	cp stubs/Shutdown_MFD.exe /Windows/Shutdown_MFD.exe
	if [ "$1" = start ]; then gui "$out/IUploader_MFD.exe"; else gui "$uploader/DllController_MFD.exe"; fi
	;;
*)
	echo "usage: bash uploader.sh test|start|controller" >&2
	exit 2
	;;
esac
