#!/bin/sh
# Starts the launcher the way a user does, against the stand-ins in stubs/.
# Usage: ./start.sh [--offline]
# The launcher runs in $CYRIBEX_HOME/launcher (default /tmp/cyribex/launcher), with data/, game/
# and updater/ beside it. The stand-ins record what they ran in $CYRIBEX_HOME/stubs.log.
set -e
Repo=$(cd "$(dirname "$0")" && pwd)
Root=${CYRIBEX_HOME:-/tmp/cyribex}
mkdir -p "$Root/data" "$Root/game" "$Root/updater"
dotnet build "$Repo/src/CyriBex.csproj" -o "$Root/launcher"
cp "$Repo/stubs/updater/Launcher-Updater.exe" "$Root/updater/"
chmod +x "$Root/updater/Launcher-Updater.exe"

rm -f "$Root/servers.txt"
python3 "$Repo/stubs/serve.py" 0 0 "$@" > "$Root/servers.txt" &
Servers=$!
trap 'kill $Servers' EXIT
until [ -s "$Root/servers.txt" ]; do sleep 0.2; done
read _ S3Url _ StatusUrl < "$Root/servers.txt"

export AWS_ENDPOINT_URL_S3="$S3Url"
export CYRIBEX_STATUS_URL="$StatusUrl"
export CYRIBEX_STUB_LOG="$Root/stubs.log"
export PATH="$Repo/stubs/bin:$PATH"
cd "$Root/launcher"
if [ -n "$DISPLAY" ]; then ./CyriBex; else xvfb-run -a ./CyriBex; fi
