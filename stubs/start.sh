#!/usr/bin/env bash
# Starts the tool against its stand-ins: the bucket (bucket.js) and the simulated device
# (device.txt beside the tool). Usage: bash stubs/start.sh [beta]
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
out="$stubs/../src/bin/Debug/net48"
dotnet build "$stubs/../src" -v quiet -nologo
[ -d "$stubs/node_modules" ] || npm ci --prefix "$stubs"
# The bucket stand-in's documented keys.
sed -i -e 's#<value>YOUR_AWS_ACCESS_KEY</value>#<value>S3RVER</value>#' \
       -e 's#<value>YOUR_AWS_SECRET_KEY</value>#<value>S3RVER</value>#' "$out/SV43FirmwareTool.exe.config"
# Older than the bucket's release version (12), so the tool offers the upgrade.
[ -s "$out/device.txt" ] || echo "normal 11" > "$out/device.txt"
cd "$out"
exec node "$stubs/bucket.js" mono SV43FirmwareTool.exe "$@"
