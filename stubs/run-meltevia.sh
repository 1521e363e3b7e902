#!/usr/bin/env bash
# Starts MelteVia (MelteVia/) on this machine: its three server URLs go to the server stand-in
# (MELTEVIA_SERVER), and its token file, images and logs live under MELTEVIA_DIR
# (CloudToken/CloudToken.txt, ServiceImages/, ServiceLogs/), where the app writes the token when
# started with the same MELTEVIA_DIR. It listens on TCP 9119.
# Usage: stubs/run-meltevia.sh [server-url]   (default: $MELTEVIA_SERVER, else http://127.0.0.1:5080)
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
export MELTEVIA_SERVER="${1:-${MELTEVIA_SERVER:-http://127.0.0.1:5080}}"
export MELTEVIA_DIR="${MELTEVIA_DIR:-$root/.run/meltevia}"
mkdir -p "$MELTEVIA_DIR"
echo "MelteVia: server $MELTEVIA_SERVER, folder $MELTEVIA_DIR, log $MELTEVIA_DIR/ServiceLogs/" >&2
exec dotnet run --project "$root/MelteVia/MelteVia.csproj"
