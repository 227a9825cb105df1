#!/usr/bin/env bash
# Starts the E-SDC service on http://localhost:8888 with its stand-ins: pcscd, the card stand-in, whose state
# (keys, certificate, PIN, counters) is kept in .state/card, and the TaxCore and licence server stand-in on
# http://127.0.0.1:5080. Ctrl-C stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."
source scripts/common.sh
state=.state

install_packages
start_pcscd "$state"
dotnet build DALREVO.slnx
dotnet stubs/SecureElement/bin/Debug/net10.0/SecureElement.dll "$state/card" http://127.0.0.1:5080 &
started+=($!)
sleep 2
dotnet stubs/TaxCore/bin/Debug/net10.0/TaxCore.dll "$state/card" --urls http://127.0.0.1:5080 &
started+=($!)
dotnet ESDC/bin/Debug/net10.0/ESDC.dll --contentRoot "$PWD/ESDC" &
started+=($!)
wait
