#!/usr/bin/env bash
# Starts the service on 127.0.0.1:${PORT:-8080}: nginx in front of mono-fastcgi-server4, in the foreground.
#   PORT      port to listen on (default 8080)
#   ERP_DATA  folder of the ERP stand-in's answers (default stubs/sample)
#   WORK_DIR  working folder, where saved attachments land (default work/)
#   NO_BUILD  set to 1 to skip building src/
set -eu
ROOT=$(cd "$(dirname "$0")" && pwd)
PORT=${PORT:-8080}
export ERP_DATA=${ERP_DATA:-$ROOT/stubs/sample}
WORK_DIR=${WORK_DIR:-$ROOT/work}
[ "${NO_BUILD:-}" = 1 ] || dotnet build "$ROOT/src/VendorSystemService.csproj" -nologo -v q
mkdir -p "$WORK_DIR"
RUN=$(mktemp -d)
sed -e "s|@USER@|$(id -un)|" -e "s|@RUN@|$RUN|g" -e "s|@PORT@|$PORT|" -e "s|@SITE@|$ROOT/src|" \
    "$ROOT/nginx.conf" > "$RUN/nginx.conf"
cd "$WORK_DIR"
fastcgi-mono-server4 --applications=/:"$ROOT/src" --socket=unix:"$RUN/fastcgi.sock" &
FCGI=$!
nginx -e stderr -p "$RUN" -c "$RUN/nginx.conf" -g 'daemon off;' &
NGINX=$!
trap 'kill $NGINX $FCGI 2>/dev/null; wait; rm -rf "$RUN"' EXIT
trap 'exit 0' INT TERM
echo "VendorSystem on http://127.0.0.1:$PORT/"
wait -n
