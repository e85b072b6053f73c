#!/usr/bin/env bash
# Makes the certificate for one run of the B2C sign-in stand-in (https://127.0.0.1:5443) in folder $1:
#   b2c.crt, b2c.key  - the stand-in's certificate and key (for Kestrel)
#   ca-bundle.crt     - the machine's CA bundle plus b2c.crt; point SSL_CERT_FILE at it so .NET trusts the stand-in
set -euo pipefail
out="${1:?usage: make-cert.sh OUTDIR}"
mkdir -p "$out"
openssl req -x509 -newkey rsa:2048 -nodes -days 7 -subj "/CN=127.0.0.1" \
  -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" \
  -keyout "$out/b2c.key" -out "$out/b2c.crt" 2>/dev/null
cat /etc/ssl/certs/ca-certificates.crt "$out/b2c.crt" > "$out/ca-bundle.crt"
