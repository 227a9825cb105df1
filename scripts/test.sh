#!/usr/bin/env bash
# Builds every project of the solution and runs every test, on a clean checkout.
# Installs with apt-get what the tests need: the PC/SC library that stubs/PCSC calls.
set -euo pipefail
cd "$(dirname "$0")/.."

missing=()
for package in libpcsclite1; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

dotnet build DALREVO.slnx
dotnet test DALREVO.slnx --no-build
