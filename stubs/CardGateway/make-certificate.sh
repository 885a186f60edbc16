#!/usr/bin/env bash
# Makes the card gateway stand-in's certificate (for the gateway hosts NSCreditCard names), signed by a
# CA of its own, and makes Mono trust that CA for this user (cert-sync). Usage: make-certificate.sh <folder>
set -euo pipefail
dir=$1
mkdir -p "$dir"
cd "$dir"
[ -f gateway.pfx ] || {
    openssl req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.crt -days 3650 -subj "/CN=Card gateway stand-in CA $(date +%s%N)" 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -keyout gateway.key -out gateway.csr -subj "/CN=test.authorize.net" 2>/dev/null
    printf 'subjectAltName=DNS:test.authorize.net,DNS:secure.authorize.net,DNS:gateway.merchantplus.com\n' > san.ext
    openssl x509 -req -in gateway.csr -CA ca.crt -CAkey ca.key -CAcreateserial -out gateway.crt -days 3650 -extfile san.ext 2>/dev/null
    openssl pkcs12 -export -out gateway.pfx -inkey gateway.key -in gateway.crt -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 2>/dev/null
}
cert-sync --quiet --user ca.crt
