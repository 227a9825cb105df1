#!/usr/bin/env bash
# Builds every project of the solution and runs every test, on a clean checkout.
# The tests host the real Program and start the card stand-in themselves; this script gives them pcscd.
set -euo pipefail
cd "$(dirname "$0")/.."
source scripts/common.sh

install_packages
start_pcscd "$(mktemp -d)"
dotnet build DALREVO.slnx
dotnet test DALREVO.slnx --no-build
