#!/usr/bin/env bash
# Builds the library and the stand-ins, then serves SITE (default site/) at 127.0.0.1:PORT
# (default 8080): the Director stand-in on the pipe that SITE's web.config names,
# fastcgi-mono-server4 on FCGI_PORT (default PORT+1) and nginx. Ctrl-C or a kill stops all three.
#   bash start.sh [PORT] [SITE] [FCGI_PORT]
set -eu
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-8080}
site=$(cd "${2:-$here/site}" && pwd)
fcgi=${3:-$((port + 1))}
run=$(mktemp -d)
chmod 755 "$run"

for project in src/ELVOZA.csproj stubs/Director/Director.csproj; do
  dotnet build "$here/$project" -nologo -v q -clp:ErrorsOnly >&2
done
mkdir -p "$site/bin"
cp "$here"/src/bin/Debug/net48/{ELVOZA,VZL}.dll "$site/bin/"

pipe=$(sed -n 's/.*key="DirectorPipe" *value="\([^"]*\)".*/\1/p' "$site/web.config")
sed -e "s|FCGI_PORT|$fcgi|; s|PORT|$port|; s|RUN|$run|g" "$here/site/nginx.conf" > "$run/nginx.conf"

pids=""
trap 'kill $pids 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
mono "$here/stubs/Director/bin/Debug/net48/Director.exe" "$pipe" >&2 &
pids="$pids $!"
MONO_URI_DOTNETRELATIVEORABSOLUTE=true fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$fcgi" >&2 &
pids="$pids $!"
nginx -p "$run" -c "$run/nginx.conf" &
pids="$pids $!"

for i in $(seq 1 120); do
  # nginx answers 502 until fastcgi-mono-server4 listens
  case $(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/") in
    000|502) sleep 0.5 ;;
    *) break ;;
  esac
done
echo "ELVOZA serving http://127.0.0.1:$port/"
wait
