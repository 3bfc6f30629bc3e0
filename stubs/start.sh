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
# its loaded aircraft (stubs/sim/SimObjects/Airplanes/StandIn User) and the global cameras.cfg,
# copied once to where the program reads and patches it (roaming application data, Microsoft/FSX)
export BELLARIA_SIM_AIRCRAFT_FILE="${BELLARIA_SIM_AIRCRAFT_FILE:-$root/stubs/sim/SimObjects/Airplanes/StandIn User/aircraft.cfg}"
cameras="${XDG_CONFIG_HOME:-$HOME/.config}/Microsoft/FSX/cameras.cfg"
if [ ! -e "$cameras" ]; then mkdir -p "$(dirname "$cameras")"; cp "$root/stubs/sim/cameras.cfg" "$cameras"; fi
# the simulator stand-in's call log (what the simulator received), started empty beside BellaRia.exe
export BELLARIA_SIM_LOG="${BELLARIA_SIM_LOG:-$out/simconnect.log}"
: > "$BELLARIA_SIM_LOG"
# the desktop opener that Process.Start hands web addresses and files to: a stand-in that records them
export PATH="$root/stubs/opener:$PATH"

# the network stand-ins, each on a free port of 127.0.0.1 and stopped when the program ends; the
# program's settings (BellaRia.exe.config) point at them
free_port() { python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])'; }
set_address() { sed -i "s#key=\"$1\" value=\"[^\"]*\"#key=\"$1\" value=\"$2\"#" "$out/BellaRia.exe.config"; }
pids=()
# weather and clock (stubs/weather): MetarUrl and TimeUrl
wport="$(free_port)"
python3 "$root/stubs/weather/weather.py" "$wport" "$root/stubs/weather/stations.json" & pids+=($!)
set_address MetarUrl "http://127.0.0.1:$wport/adds/dataserver_current/"
set_address TimeUrl "http://127.0.0.1:$wport/"
# route finder (stubs/routefinder): RouteFinderUrl
rfport="$(free_port)"
python3 "$root/stubs/routefinder/routefinder.py" "$rfport" & pids+=($!)
set_address RouteFinderUrl "http://127.0.0.1:$rfport/free/"
# OpenSky (stubs/opensky): OpenSkyUrl
osport="$(free_port)"
python3 "$root/stubs/opensky/opensky.py" "$osport" & pids+=($!)
set_address OpenSkyUrl "http://127.0.0.1:$osport/"
# the RealTraffic feeder (stubs/realtraffic): connects to the program's port 10747, sends to 49003
python3 "$root/stubs/realtraffic/feeder.py" 10747 49003 & pids+=($!)
( while kill -0 $$ 2>/dev/null; do sleep 2; done; kill "${pids[@]}" 2>/dev/null ) &

cd "$out"
if [ -n "${DISPLAY:-}" ]; then exec mono BellaRia.exe; else exec xvfb-run -a -s "-screen 0 1400x900x24" mono BellaRia.exe; fi
