#!/usr/bin/env bash
# Serves this example site on 127.0.0.1 with the xsp4 stand-in stubs/Xsp (Debian's xsp4 4.2 does not
# start on Mono 6.8; see stubs/Xsp/XspHost.cs). Same options as xsp4: --address, --port, --root.
# Usage: examples/ListControlSite/start.sh [port] [install-root]
#   port: default 8080; install-root: default the repo's install/ (an absolute path, read as the
#   registry value HKLM\SOFTWARE\WELBEZA\InstallationDir through a registry folder of this run).
# Builds the licence stand-in (gcc), parts 007, 001, 003 and the server first unless NO_BUILD=1.
set -eo pipefail
site="$(cd "$(dirname "$0")" && pwd)"
repo="$(cd "$site/../.." && pwd)"
port="${1:-8080}"
install="$(cd "${2:-$repo/install}" && pwd)/"
if [ "${NO_BUILD:-0}" != 1 ]; then
  gcc -shared -fPIC -o "$repo/stubs/Licence/libexpsetin.so" "$repo/stubs/Licence/expsetin.c"
  dotnet build "$repo/007_WelbezaCustomControls/Welbeza.CustomControls.csproj" -nologo -v q >/dev/null
  dotnet build "$repo/001_WelbezaSolutionsFacadeCommonFaca/Welbeza.Solutions.Facade.CommonFacade.csproj" -nologo -v q >/dev/null
  dotnet build "$repo/003_WelbezaSolutionsFacadeDAMFacade/Welbeza.Solutions.Facade.DAMFacade.csproj" -nologo -v q >/dev/null
  dotnet build "$repo/stubs/Xsp/XspHost.csproj" -nologo -v q >/dev/null
fi
mkdir -p "$site/bin"
cp "$repo/007_WelbezaCustomControls/bin/Debug/Welbeza.CustomControls.dll" "$repo/007_WelbezaCustomControls/bin/Debug/WelbezaCommon.dll" \
  "$repo/stubs/Xsp/bin/Debug/XspHost.exe" "$site/bin/"
cp "$repo/001_WelbezaSolutionsFacadeCommonFaca/bin/Debug/"*.dll "$repo/001_WelbezaSolutionsFacadeCommonFaca/bin/Debug/"*.dll.config \
  "$repo/001_WelbezaSolutionsFacadeCommonFaca/bin/Debug/libexpsetin.so" "$site/bin/"
cp "$repo/003_WelbezaSolutionsFacadeDAMFacade/bin/Debug/"*.dll "$site/bin/"
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$(mktemp -d)}"
mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/software/welbeza"
printf '<values>\n<value name="InstallationDir"\ntype="string">%s</value>\n</values>\n' "$install" \
  > "$MONO_REGISTRY_PATH/LocalMachine/software/welbeza/values.xml"
export MONO_IOMAP=all
# The licence check's dllmap names libexpsetin.so; the site runs a shadow copy of its assemblies, so the loader finds
# the library in bin/ through the library path.
export LD_LIBRARY_PATH="$site/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
exec mono "$site/bin/XspHost.exe" --address 127.0.0.1 --port "$port" --root "$site"
