#!/bin/bash
# Test certificates for the EET stand-in (made here, not real EET certificates):
#   <dir>/eet-service.pfx  the stand-in's certificate for signing its answers
#   <dir>/<DIC>.pfx        a taxpayer's certificate; like EET's, its subject CN is the taxpayer's DIC
# usage: make-cert.sh [dir] [DIC] [password]   (defaults: <this folder>/certs CZ1212121218 eet)
set -e
D=${1:-$(dirname "$0")/certs}; DIC=${2:-CZ1212121218}; PW=${3:-eet}
mkdir -p "$D" && cd "$D"
mk() {
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "$2" -keyout "$1.key" -out "$1.crt" 2>/dev/null
  openssl pkcs12 -export -in "$1.crt" -inkey "$1.key" -out "$1.pfx" -passout "pass:$PW" \
    -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1
  rm -f "$1.key" "$1.crt"
}
mk eet-service "/CN=EET stand-in"
mk "$DIC" "/DC=CZ/CN=$DIC"
echo "$D/eet-service.pfx, $D/$DIC.pfx (password $PW)"
