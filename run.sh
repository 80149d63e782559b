#!/usr/bin/env bash
# Starts the back end on http://127.0.0.1:8080: nginx in front of fastcgi-mono-server4 (IIS's
# stand-in), plus the stand-in services of stubs/. Runs until Ctrl-C or TERM, which stop them all.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
port=${PORT:-8080}
fcgi=127.0.0.1:${FCGI_PORT:-9080}
run=$root/App_Data/run
[ -d bin ] || dotnet build SPR.WebAPI.csproj
mkdir -p "$run" App_Data/logs
export MONO_IOMAP=all

cat > "$run/nginx.conf" <<CONF
$([ "$(id -u)" = 0 ] && echo "user root;")
worker_processes 1;
pid $run/nginx.pid;
error_log stderr;
events { worker_connections 256; }
http {
    access_log off;
    client_max_body_size 100m;
    client_body_temp_path $run/body;
    proxy_temp_path $run/proxy;
    fastcgi_temp_path $run/fastcgi;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            root $root;
            fastcgi_pass $fcgi;
        }
    }
}
CONF

pids=()
stop() { trap - EXIT INT TERM; kill "${pids[@]}" 2>/dev/null || true; wait || true; }
trap stop EXIT
trap 'stop; exit 0' INT TERM

# Stand-in HTTP services (stubs/Program.cs) on the 127.0.0.1 URLs of Web.config.
mono bin/SPR.Stubs.exe & pids+=($!)
fastcgi-mono-server4 --applications=/:"$root" --socket=tcp:$fcgi --printlog --loglevels=Standard & pids+=($!)
fcgi_pid=$!
nginx -p "$run" -c "$run/nginx.conf" -e stderr -g 'daemon off;' & pids+=($!)
echo "Listening on http://127.0.0.1:$port/ (Ctrl-C stops)"
wait -n "$fcgi_pid" "$!"
