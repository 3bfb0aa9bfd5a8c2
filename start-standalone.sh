#!/usr/bin/env bash
# Starts the standalone program (wnersa.exe) under Mono after laying the host state a Windows
# install has: the Explorer registry key the licence check writes to, the browser's filter pages
# in %APPDATA%\Whatsnewer\_InternalFiles, and a Favorites folder. Internet Explorer is the
# stand-in from stubs/iexplore, which records the pages it is asked to open.
set -eu
here=$(cd "$(dirname "$0")" && pwd)
[ -f "$here/build/wnersa.exe" ] || dotnet build "$here/Norvevo.slnx"
mkdir -p "$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/explorer"
mkdir -p "$HOME/.config/Whatsnewer/_InternalFiles" "$HOME/Favorites"
cp "$here"/NorvevoStandAlone/InternalFiles/*.htm "$HOME/.config/Whatsnewer/_InternalFiles/"
cd "$here/build"
# Mono names every other Mono process after the runtime's file, so the program's single-instance
# check sees the first program only where the runtime runs under a copy named wnersa.
[ -x wnersa ] || { cp "$(readlink -f "$(command -v mono)")" wnersa.$$ && mv -f wnersa.$$ wnersa; }
# The watcher's browser thread is a second UI thread; Mono's X input method crashes when two
# threads set it up at once, so it is left off.
PATH="$here/stubs/iexplore:$PATH" MONO_IOMAP=all MONO_WINFORMS_XIM_STYLE=disabled exec ./wnersa wnersa.exe "$@"
