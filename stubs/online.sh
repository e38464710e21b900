#!/usr/bin/env bash
# Stand-in for the launcher's online servers (version sheet, game zip host, setup host, Discord
# widget, trailer thumbnails): builds the stand-in game zip and setup into stubs/online/, then
# serves that folder on 127.0.0.1 with python's http.server (see ONLINE.md).
#   online.sh [--build-only]      env: PORT (default 8000), GAME_VERSION (default 3.6.2)
set -euo pipefail

here="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
online="$here/online"
port="${PORT:-8000}"
game_version="${GAME_VERSION:-3.6.2}"
password="xana"

build_only=0
for arg in "$@"; do
	case "$arg" in
		--build-only) build_only=1 ;;
		*) echo "usage: $0 [--build-only]   (env: PORT, GAME_VERSION)" >&2; exit 2 ;;
	esac
done

if ! [[ "$game_version" =~ ^[0-9]+(\.[0-9]+){1,3}$ ]]; then
	echo "GAME_VERSION must be numbers separated by dots, e.g. 3.6.2 (got '$game_version')" >&2
	exit 2
fi
for tool in mcs gcc zip; do
	command -v "$tool" >/dev/null || { echo "$tool is missing (apt-get install -y ${tool/mcs/mono-devel})" >&2; exit 1; }
done

work="$(mktemp -d)"
trap 'rm -rf "$work"' EXIT

# Launcher setup.
mcs -nologo -out:"$online/RentavexSetup.exe" "$here/setup/Setup.cs"

# Game zip: IFSCL.exe and IFSCL/ (the game's data folder) at the zip root.
mkdir -p "$work/IFSCL"
gcc -O2 -o "$work/IFSCL.exe" "$here/game/IFSCL.c"
# version.txt: the version's numbers one a line, no trailing newline (read with .Replace("\n", ".")).
printf '%s' "${game_version//./$'\n'}" > "$work/IFSCL/version.txt"
# plugins.txt: its presence tells the launcher the game has a plugins folder.
printf 'plugins\n' > "$work/IFSCL/plugins.txt"
rm -f "$online/IFSCL.zip"
(cd "$work" && zip -q -r -P "$password" "$online/IFSCL.zip" IFSCL.exe IFSCL)

echo "built $online/RentavexSetup.exe and $online/IFSCL.zip (game version $game_version, password $password)"

if [[ "$build_only" == 1 ]]; then
	exit 0
fi
echo "serving $online on http://127.0.0.1:$port/"
rm -rf "$work"; trap - EXIT
exec python3 -m http.server "$port" --bind 127.0.0.1 --directory "$online"
