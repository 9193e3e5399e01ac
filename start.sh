#!/usr/bin/env bash
# Starts the kiosk on the stand-ins: builds, prepares the working folder ./run and runs the
# example host there; it reads commands from stdin (see README) and prints the screen.
set -euo pipefail
cd "$(dirname "$0")"
grep -q "www.gamehall.example" /etc/hosts 2>/dev/null || echo "127.0.0.1 www.gamehall.example update-host.example www.update-host.example games.example" >> /etc/hosts
dotnet build example/Example.csproj -v q -nologo -clp:NoSummary >&2
mkdir -p run
cd run
exec ../example/bin/Debug/net10.0/GameCenter "$@"
