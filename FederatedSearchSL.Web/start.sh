#!/bin/bash
# Serves the site (src/, built first) on 127.0.0.1:$PORT, 8080 by default: ASP.NET on Mono's
# mono-fastcgi-server4 behind nginx. Stopping this script (Ctrl+C or kill) stops both.
here=$(cd "$(dirname "$0")" && pwd)
site=$here/src
tmp=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$tmp"' EXIT
trap 'exit 0' INT TERM
sed -e "s|@PORT@|${PORT:-8080}|; s|@SITE@|$site|; s|@TMP@|$tmp|g" "$here/nginx.conf" > "$tmp/nginx.conf"
# Run as root, nginx would hand the requests to workers of another user, who can't reach $tmp.
[ "$(id -u)" = 0 ] && user="user root;"
fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$tmp/fastcgi.sock" &
nginx -e stderr -p "$tmp" -c "$tmp/nginx.conf" -g "daemon off; $user" &
wait -n
