#!/usr/bin/env bash
# Builds, starts the stand-ins (SQL Server, SMS gateway, SMTP) and keeps them until stopped (Ctrl-C).
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
WEB=$RUN/StockServerIIS

dotnet build tests -v q -nologo
rm -rf "$RUN"
mkdir -p "$WEB"
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT INT TERM

python3 stubs/sqlserver.py 14330 "$WEB\\Database" src/Database/schema.sql &
python3 stubs/smsgateway.py 18082 "$RUN/sms.log" &
/usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:10025 > "$RUN/smtp.log" 2>&1 &

for port in 14330 18082 10025; do
    until (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
done
echo "SQL Server stand-in on 127.0.0.1:14330, SMS gateway on 127.0.0.1:18082, SMTP on 127.0.0.1:10025"
echo "ready" > "$RUN/ready"
wait
