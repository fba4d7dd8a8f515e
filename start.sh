#!/usr/bin/env bash
# Starts the SQL Server stand-in and the program together; the stand-in stops when the program ends.
# Type the view host's lines (see README) on standard input.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${STANDIN_PORT:-14330}"
# The user settings folder (LocalApplicationData) must exist, or .NET reports it as "".
mkdir -p "${XDG_DATA_HOME:-$HOME/.local/share}"
dotnet build PregledArtikala.slnx -v q -nologo </dev/null >&2
dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll "$PORT" .standin-data TillDb </dev/null >&2 &
STANDIN=$!
trap 'kill $STANDIN 2>/dev/null || true' EXIT
for _ in $(seq 50); do (echo > /dev/tcp/127.0.0.1/"$PORT") 2>/dev/null && break; sleep 0.2; done
dotnet 000_PregledArtikalaHost/bin/Debug/net10.0/PregledArtikala.dll
