#!/usr/bin/env bash
# Builds, starts the stand-ins (SQL Server, licence server, SMS gateway, SMTP) and hosts StockServerIIS
# in fastcgi-mono-server4 behind nginx on 127.0.0.1:18080; Ctrl-C stops all.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
WEB=$RUN/StockServerIIS
SITE=src/ObsaRen/StockServerIIS

dotnet build $SITE -v q -nologo
dotnet build tests -v q -nologo
rm -rf "$RUN"
mkdir -p "$WEB/Backup" "$RUN/nginx"
cp -r $SITE/bin $SITE/Global.asax $SITE/Web.config $SITE/ServerIIS.svc "$WEB/"
cp $SITE/SetupConfig.ini "$WEB\\SetupConfig.ini"
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT INT TERM

python3 stubs/sqlserver.py 14330 "$WEB\\Database" src/Database/schema.sql &
python3 stubs/licenceserver.py 18083 &
python3 stubs/smsgateway.py 18082 "$RUN/sms.log" &
/usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:10025 > "$RUN/smtp.log" 2>&1 &

cat > "$RUN/nginx/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx/nginx.pid;
error_log $RUN/nginx/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN/nginx/body;
    fastcgi_temp_path $RUN/nginx/fastcgi;
    proxy_temp_path $RUN/nginx/proxy;
    client_max_body_size 100m;
    server {
        listen 127.0.0.1:18080;
        root $WEB;
        location /backupdb/ { alias $WEB/Backup/; }
        location / {
            fastcgi_pass 127.0.0.1:19000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$WEB" /socket=tcp:127.0.0.1:19000 > "$RUN/fastcgi.log" 2>&1 &
nginx -c "$RUN/nginx/nginx.conf" &

for port in 14330 18083 18082 10025 19000 18080; do
    until (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 0.2; done
done
echo "StockServerIIS on http://127.0.0.1:18080/ServerIIS.svc/ (backups at /backupdb/), SQL Server stand-in on 127.0.0.1:14330,"
echo "licence server on 127.0.0.1:18083, SMS gateway on 127.0.0.1:18082, SMTP on 127.0.0.1:10025; Ctrl-C stops"
echo "ready" > "$RUN/ready"
wait
