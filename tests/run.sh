#!/usr/bin/env bash
# Builds everything and runs all tests. The tests start the stand-ins in-process; the SMTP
# stand-in's certificate is made first and trusted through SSL_CERT_FILE, which .NET reads only
# when the test process starts.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build BackEnd.slnx
pem=$(dotnet run --no-build --project stubs/Smtp -- --make-cert --dir .data/smtp)
cat /etc/ssl/certs/ca-certificates.crt "$pem" > .data/smtp/ca-bundle.crt
SSL_CERT_FILE="$PWD/.data/smtp/ca-bundle.crt" dotnet test BackEnd.slnx --no-build "$@"
