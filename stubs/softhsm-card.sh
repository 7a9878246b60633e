#!/usr/bin/env bash
# Stand-in for a smart card and its PKCS#11 driver: lays out a SoftHSM2 token in DIR that holds
# the key and certificate of a PFX, links the driver file names of BrameroDriver's table to
# libsofthsm2.so in DIR/lib, and adds the card to the reader file DIR/readers.txt.
# Run the control with SOFTHSM2_CONF=DIR/softhsm2.conf, LD_LIBRARY_PATH=DIR/lib and
# LORLEMEX_READERS=DIR/readers.txt.
#   softhsm-card.sh DIR LABEL PIN SOPIN PFX PFX-PASSWORD [ID-HEX] [ATR]
# A second call with the same LABEL adds one more key and certificate (give another ID); with
# another LABEL it lays out one more token. The ATR defaults to a HiCOS card's.
set -e
dir=$1 label=$2 pin=$3 sopin=$4 pfx=$5 pfxpass=$6 id=${7:-01} atr=${8:-3BB813008131FA524348544D4F494341A5}
module=/usr/lib/softhsm/libsofthsm2.so
mkdir -p "$dir/tokens" "$dir/lib"
dir=$(cd "$dir" && pwd)
export SOFTHSM2_CONF=$dir/softhsm2.conf
printf 'directories.tokendir = %s/tokens\nobjectstore.backend = file\nlog.level = ERROR\n' "$dir" > "$SOFTHSM2_CONF"
for driver in HiCOSPKCS11.dll HCAPKCS11.dll HCACSPKCS11.dll slbck.dll gclib.dll dkck201.dll; do
  ln -sf "$module" "$dir/lib/$driver"
done
if ! softhsm2-util --show-slots | grep -q "Label: *$label *$"; then
  softhsm2-util --init-token --free --label "$label" --pin "$pin" --so-pin "$sopin" >/dev/null
  echo "$label Reader|$atr|" >> "$dir/readers.txt"
fi
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
openssl pkcs12 -legacy -in "$pfx" -passin "pass:$pfxpass" -nocerts -nodes | openssl pkey -outform DER -out "$work/key.der"
openssl pkcs12 -legacy -in "$pfx" -passin "pass:$pfxpass" -clcerts -nokeys | openssl x509 -outform DER -out "$work/cert.der"
openssl pkey -in "$work/key.der" -inform DER -pubout -outform DER -out "$work/pub.der"
p11() { pkcs11-tool --module "$module" --token-label "$label" --login --pin "$pin" "$@" >/dev/null; }
p11 --write-object "$work/key.der" --type privkey --id "$id" --label "$label"
p11 --write-object "$work/pub.der" --type pubkey --id "$id" --label "$label"
p11 --write-object "$work/cert.der" --type cert --id "$id" --label "$label"
