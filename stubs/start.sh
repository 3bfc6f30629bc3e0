#!/usr/bin/env bash
# Starts the program as a user would, with the stand-ins of stubs/ in place of the simulator and
# the network services. Under Xvfb when there is no display. Usage: stubs/start.sh
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$root/BellaRia.csproj" -v q -nologo
out="$root/bin/Debug/net48"
export MONO_IOMAP=all
# the simulator install stand-in: registry key, FSX.cfg, scenery.cfg, add-ons.cfg, BGL scenery
"$root/stubs/sim/setup.sh"
# the user aircraft of the simulator stand-in: lat,lon,altitude ft,heading deg,on ground
export BELLARIA_SIM_USER="${BELLARIA_SIM_USER:-47.4582,8.5556,1416,160,1}"
# the airports of the stand-in scenery (stubs/sim/scenery.json), which the simulator stand-in knows
export BELLARIA_SIM_AIRPORTS="${BELLARIA_SIM_AIRPORTS:-$(python3 -c 'import json, sys; print(";".join("%s=%s,%s,%s" % (a["icao"], a["lat"], a["lon"], a["alt_ft"]) for a in json.load(open(sys.argv[1]))["airports"]))' "$root/stubs/sim/scenery.json")}"
cd "$out"
if [ -n "${DISPLAY:-}" ]; then exec mono BellaRia.exe; else exec xvfb-run -a -s "-screen 0 1400x900x24" mono BellaRia.exe; fi
