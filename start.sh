#!/bin/bash
# Starts the program under Mono (build it first: dotnet build ObbeTec.slnx). As the installer did,
# it puts the program's startup shortcut into the all-users startup folder when it is missing.
set -e
cd "$(dirname "$0")/004_ObbeTecPluginsToolFormGUI/bin/Debug/net48"
startup=/etc/xdg/autostart
[ -e "$startup/ObbeTec Font Tools.lnk" ] || { mkdir -p "$startup"; echo "mono $PWD/ObbeTecFontTools.exe INSYSTRAY" > "$startup/ObbeTec Font Tools.lnk"; }
MONO_IOMAP=all exec mono ObbeTecFontTools.exe "$@"
