#!/usr/bin/env bash
# Starts the app on the phone stand-in beside the integration server and Get ID terminal stand-ins
# (all on 127.0.0.1); the servers' lines (verification codes, accepted attendances) show in between.
# The app-data folder holds the phone's data and the integration server's state (users and tokens).
set -e
cd "$(dirname "$0")/.."
export BIOMETRIC_APPDATA="${BIOMETRIC_APPDATA:-phone-appdata}"
dotnet build Biometric.Mobile.sln -v q -nologo
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet run --no-build --project stubs/IntegrationServer -- --urls http://127.0.0.1:5100 \
  --state "$BIOMETRIC_APPDATA/integration-server.json" &
dotnet run --no-build --project stubs/Terminal -- 11111111-1111-1111-1111-111111111111 5080 &
sleep 3
BIOMETRIC_INTEGRATION_URL=http://127.0.0.1:5100/api/0/ dotnet run --no-build --project stubs/PhoneHost
