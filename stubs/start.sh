#!/usr/bin/env bash
# Starts the stand-ins that the tests and the program need, and is safe to run twice:
# - CUPS with two stand-in printer queues: Office_Laser, the office printer, whose driver offers
#   duplex and whose every job the backend stubs/office-backend.sh keeps in stubs/.run/office,
#   and PDF, a queue named as a virtual printer that the agent's printer list leaves out;
# - a self-signed certificate for localhost, trusted by Mono (cert-sync --user);
# - the print service stand-in (stubs/PrintService) on https://localhost:8443, with its state
#   (documents, telemetry.log, service.log) in stubs/.run.
set -euo pipefail
export LC_ALL=C
root=$(cd "$(dirname "$0")/.." && pwd)
state="$root/stubs/.run"
mkdir -p "$state/documents" "$state/office"
chmod 1777 "$state/office"
cp "$root"/stubs/PrintService/documents/*.pdf "$state/documents/"

if ! lpstat -r 2>/dev/null | grep -q 'scheduler is running'; then
    mkdir -p /run/cups
    /usr/sbin/cupsd
fi
install -m 0700 "$root/stubs/office-backend.sh" /usr/lib/cups/backend/office
ppd=/usr/share/ppd/cupsfilters/Generic-PDF_Printer-PDF.ppd
lpadmin -p Office_Laser -E -v "office:$state/office" -P "$ppd" 2>/dev/null
lpoptions -p Office_Laser -o Duplex=None >/dev/null
lpadmin -p PDF -E -v file:/dev/null -P "$ppd" 2>/dev/null

# Each certificate gets a subject of its own, so that Mono never confuses it with one that an
# earlier clone had it trust.
if [ ! -f "$state/cert.pfx" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/O=Print service stand-in/CN=localhost/serialNumber=$(date +%s%N)" \
        -addext 'subjectAltName=DNS:localhost,IP:127.0.0.1,DNS:127.0.0.1' \
        -addext 'basicConstraints=critical,CA:TRUE' \
        -keyout "$state/cert.key" -out "$state/cert.pem" 2>/dev/null
    openssl pkcs12 -export -in "$state/cert.pem" -inkey "$state/cert.key" \
        -out "$state/cert.pfx" -passout pass:printservice
fi
cert-sync --user "$state/cert.pem" >/dev/null

if ! (exec 3<>/dev/tcp/127.0.0.1/8443) 2>/dev/null; then
    dotnet build "$root/stubs/PrintService" -c Release -o "$state/service" --nologo -v q >/dev/null
    nohup dotnet "$state/service/PrintService.dll" "$state" >"$state/service.log" 2>&1 &
    for _ in $(seq 1 60); do
        (exec 3<>/dev/tcp/127.0.0.1/8443) 2>/dev/null && break
        sleep 0.5
    done
fi
(exec 3<>/dev/tcp/127.0.0.1/8443) 2>/dev/null || { echo "print service did not start, see $state/service.log" >&2; exit 1; }
echo "stand-ins ready: CUPS queues Office_Laser and PDF, print service on https://localhost:8443"
