#!/usr/bin/env bash
# Starts the program as a user would, with the stand-ins of stubs/ in place of the simulator and
# the network services. Under Xvfb when there is no display. Usage: stubs/start.sh
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$root/BellaRia.csproj" -v q -nologo
out="$root/bin/Debug/net48"
export MONO_IOMAP=all
# the user aircraft of the simulator stand-in: lat,lon,altitude ft,heading deg,on ground
export BELLARIA_SIM_USER="${BELLARIA_SIM_USER:-47.4582,8.5556,1416,160,1}"
# network stand-ins, each ended when the program ends: OpenSky (OpenSkyUrl points at it) and the RealTraffic feeder
standin() { ( "$@" & pid=$!; while kill -0 $$ 2>/dev/null; do sleep 1; done; kill $pid ) & }
osport=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
standin python3 "$root/stubs/opensky/opensky.py" "$osport"
sed -i "s#\(key=\"OpenSkyUrl\" value=\"\)[^\"]*#\1http://127.0.0.1:$osport/#" "$out/BellaRia.exe.config"
standin python3 "$root/stubs/realtraffic/feeder.py" 10747 49003
cd "$out"
if [ -n "${DISPLAY:-}" ]; then exec mono BellaRia.exe; else exec xvfb-run -a -s "-screen 0 1400x900x24" mono BellaRia.exe; fi
