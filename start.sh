#!/usr/bin/env bash
# Starts the stand-ins (SQL Server with fresh sample databases, SMTP, SMS Misr, Kashier) and then
# the program on http://127.0.0.1:5080, pointed at them by src/appsettings.json. Ctrl-C stops all.
# Data, logs, received mails and SMS go to .data/.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build BackEnd.slnx -v q -nologo
mkdir -p .data/images
pem=$(dotnet run --no-build --project stubs/Smtp -- --make-cert --dir .data/smtp)
cat /etc/ssl/certs/ca-certificates.crt "$pem" > .data/smtp/ca-bundle.crt

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
dotnet run --no-build --project stubs/SqlServer -- --port 14330 --data .data/sql --fresh --log .data/sql.log \
    --db ShopApi=src/Data/Schema/AppDb.sql,stubs/SqlServer/SampleData/ShopApi.sql \
    --db ShopErp=src/Data/Schema/ErpDb.sql,stubs/SqlServer/SampleData/ShopErp.sql & pids+=($!)
dotnet run --no-build --project stubs/Smtp -- --port 2525 --dir .data/smtp & pids+=($!)
dotnet run --no-build --project stubs/Sms -- --port 5081 --dir .data/sms & pids+=($!)
dotnet run --no-build --project stubs/Kashier -- --port 5082 --dir .data/kashier & pids+=($!)
for port in 14330 2525 5081 5082; do
    until (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.5; done
done

cd src
SSL_CERT_FILE="$PWD/../.data/smtp/ca-bundle.crt" Storage__ImagesStoragePath="$PWD/../.data/images" \
    dotnet run --no-build --urls http://127.0.0.1:5080
