#!/usr/bin/env bash
# Serves an ASP.NET web root with Mono's fastcgi server behind nginx, on 127.0.0.1:PORT.
#   scripts/serve.sh start WEBROOT PORT      (the fastcgi server takes PORT + 1000)
#   scripts/serve.sh stop PORT
set -e
run=/tmp/serve-$([ "$1" = stop ] && echo "$2" || echo "$3")
if [ "$1" = stop ]; then
    [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
    [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
    rm -rf "$run"
    exit 0
fi
root=$(cd "$2" && pwd); port=$3; fcgi=$((port + 1000))
"$0" stop "$port"
mkdir -p "$run"
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run;
    fastcgi_temp_path $run;
    server {
        listen 127.0.0.1:$port;
        root $root;
        client_max_body_size 20m;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
CONF
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$root" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
echo $! > "$run/fastcgi.pid"
nginx -c "$run/nginx.conf"
# Ready when the fastcgi server answers through nginx.
for i in $(seq 60); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/" || true)
    [ "$code" != 000 ] && [ "$code" != 502 ] && exit 0
    sleep 1
done
echo "serve: no answer on port $port" >&2; exit 1
