#!/usr/bin/env bash
# Builds the application, makes the database if it is missing and serves the site on
# http://127.0.0.1:${PORT:-8080}/ (Mono's FastCGI server behind nginx). Ctrl-C stops both.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
dotnet build "$ROOT/src/dravavio.csproj" -nologo -v q
DB="$ROOT/src/App_Data/CaseMana.db"
[ -f "$DB" ] || sqlite3 "$DB" < "$ROOT/src/App_Data/CaseMana.sql"

RUN=$(mktemp -d)
cat > "$RUN/nginx.conf" <<CONF
daemon off;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events {}
http {
    access_log $RUN/access.log;
    client_body_temp_path $RUN;
    fastcgi_temp_path $RUN;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        location / {
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
cd "$RUN"
fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:$FASTCGI_PORT &
trap 'kill $! 2>/dev/null' EXIT
echo "Serving http://127.0.0.1:$PORT/"
nginx -c "$RUN/nginx.conf"
