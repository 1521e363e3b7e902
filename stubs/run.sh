#!/usr/bin/env bash
# Starts DorbeTix on this machine with the stand-ins it needs: builds everything, starts the server
# stand-in (stubs/server) and one stand-in printer (stubs/printer), points the app's server setting
# at the server, puts the Windows-host stand-in (stubs/winhost) on PATH with its state folder, and
# starts the app. Stand-ins stop when the app ends.
# Usage: stubs/run.sh   (env: PORT server port, default 5080; PRINTER_TCP/PRINTER_UDP the printer's ports,
#        default 9100/3290; RUN state folder, default .run)
# Try:   stubs/winhost/winhost plug "DALNERIX N41" SN0001 127.0.0.1:9100   (plug the printer by USB)
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
run="${RUN:-$root/.run}"
port="${PORT:-5080}"
mkdir -p "$run/winhost" "$run/server" "$run/meltevia"
dotnet build "$root/DorbeTix.sln" -v q -nologo -clp:ErrorsOnly
export WINHOST_DIR="$run/winhost" MELTEVIA_DIR="$run/meltevia" PATH="$root/stubs/winhost/bin:$PATH"
dotnet "$root/stubs/server/bin/Debug/net10.0/Server.dll" --urls "http://127.0.0.1:$port" --state "$run/server" > "$run/server.log" 2>&1 &
server=$!
dotnet "$root/stubs/printer/bin/Debug/net10.0/Printer.dll" --tcp "${PRINTER_TCP:-9100}" --udp "${PRINTER_UDP:-3290}" --model "DALNERIX N41" --serial SN0001 \
    --machine-code MC0001 --version V1.0 --firmware-file "$run/firmware.bin" --state-file "$run/printer.state" > "$run/printer.log" 2>&1 &
printer=$!
trap 'kill $server $printer 2>/dev/null' EXIT
# The app asks the server for the model catalogue as it starts: wait until the server answers.
until curl -s -o /dev/null "http://127.0.0.1:$port/"; do sleep 0.5; done
app="$root/DorbeTix.Desktop/bin/Debug/net10.0"
python3 - "$app/Configs/AppConfig.json" "http://127.0.0.1:$port" "127.0.0.1:${PRINTER_UDP:-3290}" <<'PY'
import json, sys
path, server, target = sys.argv[1], sys.argv[2], sys.argv[3]
config = json.load(open(path, encoding="utf-8-sig"))
config["Server"] = server
# The LAN search asks the run printer, and any other target already listed (e.g. a second printer).
config["PrinterSearchTargets"] = [t for t in config.get("PrinterSearchTargets") or [] if t != target] + [target]
json.dump(config, open(path, "w", encoding="utf-8"), ensure_ascii=False, indent=2)
PY
echo "server log: $run/server.log (verification codes), printer log: $run/printer.log, host state: $WINHOST_DIR" >&2
cd "$app" && dotnet DorbeTix.Desktop.dll
