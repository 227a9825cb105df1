# Sourced by test.sh and start.sh: installs with apt-get what the service and its stand-ins need, starts pcscd
# (the PC/SC daemon, with the vpcd virtual reader that the card stand-in plugs into) unless it runs already,
# and stops on exit what was started here.
started=()
trap 'for pid in "${started[@]}"; do kill "$pid" 2>/dev/null; done; wait 2>/dev/null' EXIT
trap 'exit 130' INT TERM

install_packages() {
    local missing=()
    for package in libpcsclite1 pcscd vsmartcard-vpcd; do
        dpkg-query -W -f='${Status}' "$package" 2>/dev/null | grep -q "install ok installed" || missing+=("$package")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
    fi
}

start_pcscd() {
    if ! pgrep -x pcscd >/dev/null; then
        mkdir -p "$1"
        pcscd --foreground --info >"$1/pcscd.log" 2>&1 &
        started+=($!)
        sleep 1
    fi
}
