#!/bin/bash
# Starts the program under Mono (build it first: dotnet build ObbeTec.slnx). As the installer did,
# it puts the program's startup shortcut, which starts it hidden in the tray through this script
# (start.sh INSYSTRAY), into the all-users startup folder when it is missing; that folder
# (/etc/xdg/autostart) takes root, so for another user the shortcut goes into the user's own
# startup folder (~/.config/autostart), as a per-user install would.
# Mono's machine registry (/etc/mono/registry) is root's too, and its Fonts key lists the system fonts
# folder, which is the user's own ~/.fonts: for another user Mono keeps that hive in the user's own
# registry folder (~/.mono/registry), unless MONO_REGISTRY_PATH names one.
cd "$(dirname "$0")/ObbeTecFontTools/bin/Debug/net48" || exit 1
startup="${XDG_CONFIG_DIRS:-/etc/xdg}"
startup="${startup%%:*}/autostart"
shortcut() { [ -e "$1/ObbeTec Font Tools.lnk" ] || { mkdir -p "$1" && echo "$(cd ../../../.. && pwd)/start.sh INSYSTRAY" > "$1/ObbeTec Font Tools.lnk"; } 2>/dev/null; }
shortcut "$startup" || [ -e "$HOME/.config/autostart/ObbeTec Font Tools.lnk" ] || shortcut "$HOME/.config/autostart"
[ "$(id -u)" = 0 ] || export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$HOME/.mono/registry}"
MONO_IOMAP=all exec mono ObbeTecFontTools.exe "$@"
