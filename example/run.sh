#!/usr/bin/env bash
# Builds the example and the cloud stand-in, starts the stand-in on 127.0.0.1:18743 (the port in
# Resources/hiarConfig.json), runs the example beside it and stops it after.
# Usage: bash example/run.sh <appkey> <secret> [frames]
set -euo pipefail
if [ $# -lt 2 ]; then echo "usage: bash example/run.sh <appkey> <secret> [frames]" >&2; exit 2; fi
here="$(cd "$(dirname "$0")" && pwd)"
work="$(mktemp -d)"
server=""
stop() { if [ -n "$server" ]; then kill "$server" 2>/dev/null || true; wait "$server" 2>/dev/null || true; fi; rm -rf "$work"; }
trap stop EXIT
for project in "$here/Example.csproj" "$here/../stubs/server/CloudServer.csproj"; do
  dotnet build "$project" -nologo > "$work/build.log" 2>&1 || { cat "$work/build.log"; exit 1; }
done

mono "$here/../stubs/server/bin/Debug/net48/CloudServer.exe" 18743 "$here/catalog" > "$work/server.log" 2>&1 &
server=$!
for _ in $(seq 100); do grep -q listening "$work/server.log" && break; kill -0 "$server" || { cat "$work/server.log"; exit 1; }; sleep 0.1; done
sed 's/^/[cloud] /' "$work/server.log"

export HIAR_STUB_SCENE="$here/scene.txt"
export UNITY_PERSISTENT_DATA_PATH="$work/persistent" UNITY_TEMPORARY_CACHE_PATH="$work/cache"
mono "$here/bin/Debug/net48/Example.exe" "$@"
tail -n +2 "$work/server.log" | sed 's/^/[cloud] /'
