#!/usr/bin/env bash
# Starts Azurite (the Azure Storage emulator from npm) on 127.0.0.1:10000 and uploads the offline
# map pack(s) of this folder to the container the app names. Run `npm ci` in this folder first.
set -e
cd "$(dirname "$0")"
DATA="${AZURITE_DATA:-/tmp/normetia-azurite}"
mkdir -p "$DATA"
node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$DATA" --skipApiVersionCheck --silent > "$DATA/azurite.log" 2>&1 &
echo $! > "$DATA/azurite.pid"
node upload.js
