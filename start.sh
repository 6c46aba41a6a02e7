#!/usr/bin/env bash
# Builds DupeCat and the kernel32 stand-in, then starts DupeCat under Mono with the Windows
# stand-ins of stubs/. Runs on $DISPLAY, or under Xvfb where there is no screen.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
gcc -shared -fPIC -O2 -o "$here/stubs/libkernel32.so" "$here/stubs/kernel32.c"
dotnet build "$here/src/DupeCat.csproj" -c Release -nologo -v q -clp:ErrorsOnly >&2
export PATH="$here/stubs/bin:$PATH" LD_PRELOAD="$here/stubs/libkernel32.so"
exe="$here/src/bin/Release/net48/DupeCat.exe"
if [ -n "$DISPLAY" ]; then exec mono "$exe" "$@"; else exec xvfb-run -a mono "$exe" "$@"; fi
