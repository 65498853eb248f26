#!/usr/bin/env bash
# Uruchomienie serwisu pod ASP.NET: Mono fastcgi-mono-server4 za nginx, baza w zastępstwie SQL Servera (stubs/).
#   ./start.sh briralor     -> http://127.0.0.1:8080/ws_wydawka.asmx
#   ./start.sh PhoneModule  -> http://127.0.0.1:8081/ws_eMagWyrobow.asmx
# Instaluje brakujące pakiety, uruchamia PostgreSQL i zastępstwo (baza ze schematem, gdy jej nie ma), buduje.
set -euo pipefail
KORZEN=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
URUCHOM=$KORZEN/.uruchom
ZASTEPSTWO=$KORZEN/stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll

przygotuj() {
  local brak=()
  for p in mono-devel mono-fastcgi-server4 nginx-light postgresql; do
    dpkg -s "$p" >/dev/null 2>&1 || brak+=("$p")
  done
  if [ ${#brak[@]} -gt 0 ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${brak[@]}" >/dev/null
  fi
  local wersja klaster port zamek
  read -r wersja klaster port _ < <(pg_lsclusters -h | head -1)
  zamek=/var/run/postgresql/.s.PGSQL.$port.lock
  for _ in $(seq 30); do
    pg_lsclusters -h | grep -q online && break
    # zamek gniazda po PostgreSQL, który już nie działa (jego numer procesu mógł dostać inny program)
    [ -f "$zamek" ] && [ "$(ps -p "$(head -1 "$zamek")" -o comm= 2>/dev/null)" != postgres ] && rm -f "$zamek"
    pg_ctlcluster "$wersja" "$klaster" start 2>/dev/null && break
    sleep 1
  done
  psql -d postgres -c '' 2>/dev/null || su postgres -c "createuser -s $(whoami)"
  mkdir -p "$URUCHOM"
  dotnet build "$KORZEN/Backend.slnx" -v q -nologo
}

# $1: baza; zakłada ją przez zastępstwo, gdy jej nie ma, i uruchamia zastępstwo na 127.0.0.1:1433
zastepstwo() {
  dotnet "$ZASTEPSTWO" --schemat "$1" "$KORZEN/src/briralor/schemat.sql"
  if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
    nohup dotnet "$ZASTEPSTWO" >"$URUCHOM/zastepstwo.log" 2>&1 </dev/null &
    for _ in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null && return; sleep 1; done
    echo "zastępstwo SQL Servera nie wystartowało" >&2; return 1
  fi
}

# $1: program (folder w src), $2: port http, $3: port fastcgi, $4: plik .asmx
serwis() {
  local aplikacja=$KORZEN/src/$1 katalog=$URUCHOM/$1
  mkdir -p "$katalog"
  [ -f "$katalog/nginx.pid" ] && kill "$(cat "$katalog/nginx.pid")" 2>/dev/null || true
  pkill -f "socket=tcp:127.0.0.1:$3" || true
  sleep 1
  cat >"$katalog/nginx.conf" <<EOF
pid $katalog/nginx.pid;
error_log $katalog/nginx-error.log;
events {}
http {
  access_log $katalog/nginx-access.log;
  client_body_temp_path $katalog;
  fastcgi_temp_path $katalog;
  server {
    listen 127.0.0.1:$2;
    root $aplikacja;
    location / {
      fastcgi_pass 127.0.0.1:$3;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
EOF
  nohup fastcgi-mono-server4 /applications=/:"$aplikacja" /socket=tcp:127.0.0.1:"$3" >"$katalog/fastcgi.log" 2>&1 </dev/null &
  nginx -c "$katalog/nginx.conf"
  for _ in $(seq 120); do
    curl -sf -m 60 "http://127.0.0.1:$2/$4?wsdl" >/dev/null && { echo "$1: http://127.0.0.1:$2/$4"; return; }
    sleep 1
  done
  echo "$1 nie odpowiada, zob. $katalog" >&2; return 1
}

if [ "${BASH_SOURCE[0]}" = "$0" ]; then
  przygotuj
  zastepstwo briralor
  case "${1:-}" in
    briralor) serwis briralor 8080 9000 ws_wydawka.asmx ;;
    PhoneModule) serwis PhoneModule 8081 9001 ws_eMagWyrobow.asmx ;;
    *) echo "użycie: ./start.sh briralor|PhoneModule" >&2; exit 2 ;;
  esac
fi
