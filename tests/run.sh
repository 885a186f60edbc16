#!/usr/bin/env bash
# Builds everything and runs all tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Backend.slnx -nologo -v q
# The SQL Server stand-in (stubs/SqlServer) on the port the tests use, with a data folder of its own.
data=$(mktemp -d)
mono stubs/SqlServer/bin/Debug/SqlServerStandIn.exe 14330 "$data" > /tmp/server.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$data"' EXIT
# Integrated (Trusted_Connection) logins: Mono's client signs in with NTLM through GSSAPI
# (Debian's gss-ntlmssp), taking the credentials from this file; the stand-in lets them in.
echo "WORKGROUP:$(id -un):any" > "$data/ntlm-users"
export NTLM_USER_FILE="$data/ntlm-users"
# The card gateway stand-in (stubs/CardGateway) as the web proxy on port 14340, under a certificate
# that make-certificate.sh makes and has Mono trust.
bash stubs/CardGateway/make-certificate.sh stubs/CardGateway/bin/certificate > /dev/null
mono stubs/CardGateway/bin/Debug/CardGatewayStandIn.exe 14340 stubs/CardGateway/bin/certificate/gateway.pfx > /tmp/gateway.log 2>&1 &
gateway=$!
trap 'kill $server $gateway 2>/dev/null; rm -rf "$data"' EXIT
sleep 1
cd tests/Backend.Tests/bin/Debug
set +e
xvfb-run -a -s "-screen 0 1024x768x24" mono xunit.console.exe Backend.Tests.dll -noshadow -xml results.xml
rc=$?
set -e
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("results.xml").getroot().find("assembly")
print("%s passed, %s failed" % (a.get("passed"), int(a.get("failed")) + int(a.get("errors"))))
PY
exit $rc
