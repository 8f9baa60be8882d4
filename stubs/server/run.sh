#!/usr/bin/env bash
# Starts the program from its build output folder with the server stand-in (server.py) in front of
# it: the sample folder's plates and info pages, and an update database one data version newer
# than the shipped one. Build first (dotnet build at the project root).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
out="$here/../../001_SimPlatesUltra/bin/Debug/net48"
port=${PORT:-8765}
work=$(mktemp -d)
cp "$out/GridComCtl.ocx" "$work/update.db"
sqlite3 "$work/update.db" "UPDATE Settings SET SettingValue = '2026.12' WHERE SettingKey = 'DataVersion'"
python3 "$here/server.py" --folder "$here/sample" --update-db "$work/update.db" --program-version 1.0.0.0 --port "$port" &
server=$!
trap 'kill $server; rm -rf "$work"' EXIT
sleep 1
cd "$out"
http_proxy="http://127.0.0.1:$port" MONO_IOMAP=all mono SimPlatesUltra.exe
