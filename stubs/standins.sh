#!/usr/bin/env bash
# Builds NormeTia.sln, starts the stand-in servers (the NormeTia backend, Azurite holding the map packs, the
# B2C sign-in), sets the settings that point the app at them, runs the command given (the app's console if
# none) in the foreground, and stops the servers when it ends.
#   bash stubs/standins.sh [command ...]
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build NormeTia.sln -nologo -v q
run=$(mktemp -d)
pids=()
azurite=
# Azurite closes its service on SIGTERM but does not exit; its blobs are only this run's, so it is killed.
trap 'kill "${pids[@]}" 2>/dev/null; kill -9 $azurite 2>/dev/null || true' EXIT

# The NormeTia backend stand-in on 127.0.0.1:5080.
NORMETIA_BACKEND_DATA="$run/backend" dotnet stubs/NormeTia.Backend/bin/Debug/net10.0/NormeTia.Backend.dll > "$run/backend.log" 2>&1 &
pids+=($!)
export NORMETIA_BACKEND_URL=http://127.0.0.1:5080/

# Azurite, the Azure Storage emulator, holding the map packs, on 127.0.0.1:10000.
[ -d stubs/azurite/node_modules ] || (cd stubs/azurite && npm ci --no-audit --no-fund)
AZURITE_DATA="$run/azurite" bash stubs/azurite/start.sh > /dev/null
azurite=$(cat "$run/azurite/azurite.pid")
export NORMETIA_STORAGE_URL=http://127.0.0.1:10000/devstoreaccount1
export NORMETIA_STORAGE_SAS='sv=2026-10-06&se=2099-12-31T00%3A00%3A00Z&sr=c&sp=r&sig=jUrmVeSoIskYipS3ZMLruIPb%2FJLKBB3cBrPmsPiaUgw%3D'

# The Azure AD B2C sign-in stand-in on https://127.0.0.1:5443, with a certificate made for this run and
# trusted through SSL_CERT_FILE only.
bash stubs/B2C.SignIn/make-cert.sh "$run/b2c"
dotnet stubs/B2C.SignIn/bin/Debug/net10.0/B2C.SignIn.dll --Kestrel:Certificates:Default:Path="$run/b2c/b2c.crt" \
  --Kestrel:Certificates:Default:KeyPath="$run/b2c/b2c.key" > "$run/b2c.log" 2>&1 &
pids+=($!)
export SSL_CERT_FILE="$run/b2c/ca-bundle.crt" NORMETIA_B2C_HOST=127.0.0.1:5443 NORMETIA_B2C_REDIRECT_URI=http://localhost

until curl -sk -o /dev/null https://127.0.0.1:5443/; do sleep 0.5; done
until curl -sf http://127.0.0.1:5080/api/upload/userevents > /dev/null; do sleep 0.5; done
echo "stand-ins up; their logs are in $run"
if [ $# -eq 0 ]; then
  set -- dotnet run --no-build --project Zenvador.NormeTia.Droid
fi
"$@"
