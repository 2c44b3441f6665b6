#!/bin/sh
# Starts the stand-ins of the start's example (README "Start") in the background on 127.0.0.1: the phone
# (stubs/Phone, test commands 11000, test app 11001, diag 11002), the corporate web (stubs/Web, 8080) with the PKI/DBS TLS
# servers (2002, 2003; its certificate <folder>/pki.pem, trusted with cert-sync --user), SRP (stubs/SRP,
# 8400) and CIM (stubs/CIM, 5100; its data copied to <folder>/cim), with their state in the folder given
# (default /tmp/motoservice-standins).
# Prints the settings that point the program at them: `eval "$(stubs/run-standins.sh)"` sets them.
# Their process ids go to <folder>/pids (stop them with: kill $(cat <folder>/pids)).
ROOT=$(cd "$(dirname "$0")/.." && pwd)
DIR=${1:-/tmp/motoservice-standins}
mkdir -p "$DIR"
[ -f "$DIR/phone-state.txt" ] || cp "$ROOT/stubs/Phone/phone-state.txt" "$DIR/phone-state.txt"
mono "$ROOT/stubs/Phone/bin/Debug/net48/Phone.exe" --state "$DIR/phone-state.txt" --tcmd-port 11000 --app-port 11001 --diag-port 11002 >"$DIR/phone.out" 2>&1 &
echo $! >"$DIR/pids"
mono "$ROOT/stubs/Web/bin/Debug/net48/Web.exe" --port 8080 --updates "$DIR/web-updates.log" --pki-port 2002 --dbs-port 2003 --pki-cert "$DIR" >"$DIR/web.out" 2>&1 &
echo $! >>"$DIR/pids"
mono "$ROOT/stubs/SRP/bin/Debug/net48/SRP.exe" --port 8400 --store "$DIR/srp-store" >"$DIR/srp.out" 2>&1 &
echo $! >>"$DIR/pids"
[ -d "$DIR/cim" ] || cp -r "$ROOT/stubs/CIM/data" "$DIR/cim"
mono "$ROOT/stubs/CIM/bin/Debug/net48/CimServer.exe" "$DIR/cim" 5100 </dev/null >"$DIR/cim.out" 2>&1 &
echo $! >>"$DIR/pids"
sleep 3
cert-sync --user "$DIR/pki.pem" >/dev/null
echo "export PHONE_STATE='$DIR/phone-state.txt' PATH='$ROOT/stubs/Phone/Adb/bin/Debug/net48':\"\$PATH\""
echo "export CYVATEC_WEB_HOST=http://127.0.0.1:8080 SRP_BASE_URL=http://127.0.0.1:8400/ MOTO_STORAGE='$DIR/storage'"
