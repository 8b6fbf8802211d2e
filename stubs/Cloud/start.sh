#!/usr/bin/env bash
# Stand-in for the print service's cloud: starts its blob storage (Azurite, from npm) in the
# background unless port 10000 already answers, then the cloud itself in the foreground.
# Run from anywhere: bash stubs/Cloud/start.sh [--storage]
set -euo pipefail
cd "$(dirname "${BASH_SOURCE[0]}")/../.."
cloud=stubs/Cloud

answering() { (exec 3<>/dev/tcp/127.0.0.1/10000) 2>/dev/null; }

if ! answering; then
    [ -x "$cloud/node_modules/.bin/azurite-blob" ] || npm install --prefix "$cloud" --no-audit --no-fund
    mkdir -p "$cloud/run/azurite"
    "$cloud/node_modules/.bin/azurite-blob" --silent --disableTelemetry --skipApiVersionCheck \
        --blobHost 127.0.0.1 --blobPort 10000 --location "$cloud/run/azurite" >"$cloud/run/azurite.log" 2>&1 &
    for _ in $(seq 1 60); do answering && break; sleep 0.5; done
    answering || { echo "Azurite did not answer on 127.0.0.1:10000, see $cloud/run/azurite.log" >&2; exit 1; }
fi

# --storage: only the blob storage, for the tests, which start the cloud themselves.
[ "${1:-}" = "--storage" ] && exit 0
exec dotnet run --project "$cloud"
