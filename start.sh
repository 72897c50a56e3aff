#!/bin/bash
# Starts the program under Mono (build it first: dotnet build ObbeTec.slnx). As the installer did,
# it puts the program's startup shortcut into the all-users startup folder when it is missing; that
# folder (/etc/xdg/autostart) takes root, so for another user the step is skipped with a note.
cd "$(dirname "$0")/004_ObbeTecPluginsToolFormGUI/bin/Debug/net48" || exit 1
startup="${XDG_CONFIG_DIRS:-/etc/xdg}"
startup="${startup%%:*}/autostart"
[ -e "$startup/ObbeTec Font Tools.lnk" ] || { mkdir -p "$startup" && echo "mono $PWD/ObbeTecFontTools.exe INSYSTRAY" > "$startup/ObbeTec Font Tools.lnk"; } 2>/dev/null ||
	echo "start.sh: no startup shortcut in $startup (it takes root)" >&2
MONO_IOMAP=all exec mono ObbeTecFontTools.exe "$@"
