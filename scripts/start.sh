#!/usr/bin/env bash
# Starts the E-SDC service on http://localhost:8888 with what it needs here; Ctrl-C stops it.
set -euo pipefail
cd "$(dirname "$0")/.."

dpkg -s libpcsclite1 >/dev/null 2>&1 || { apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y libpcsclite1; }

exec dotnet run --project 003_ESDC
