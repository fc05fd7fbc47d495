#!/bin/bash
# Builds the handler and serves it at http://127.0.0.1:8080/Handler.ashx:
# nginx -> fastcgi-mono-server4, with the Bank of China page from stubs/boc.py.
set -e
cd "$(dirname "$0")"
dotnet build src/CurrentRate.csproj
python3 stubs/boc.py &
pids=$!
trap 'kill $pids' EXIT
http_proxy=http://127.0.0.1:8081 fastcgi-mono-server4 /applications=/:src /socket=tcp:127.0.0.1:9000 &
pids="$pids $!"
nginx -p "$PWD" -c nginx.conf
