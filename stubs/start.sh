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
# the weather and clock stand-in (stubs/weather) on a free port of 127.0.0.1, and the program's
# settings MetarUrl and TimeUrl pointed at it; it ends when the program ends
wport="$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')"
python3 "$root/stubs/weather/weather.py" "$wport" "$root/stubs/weather/stations.json" &
python3 - "$out/BellaRia.exe.config" "http://127.0.0.1:$wport" <<'PY'
import re, sys
text = open(sys.argv[1], encoding="utf-8").read()
text = re.sub(r'(key="MetarUrl" value=")[^"]*', r'\g<1>' + sys.argv[2] + "/adds/dataserver_current/", text)
text = re.sub(r'(key="TimeUrl" value=")[^"]*', r'\g<1>' + sys.argv[2] + "/", text)
open(sys.argv[1], "w", encoding="utf-8").write(text)
PY
# the stand-in opener of files and addresses (globe-viewer KML files)
export PATH="$root/stubs/opener:$PATH"
# the route-finder stand-in on a free port, stopped when the program ends; RouteFinderUrl points at it
rfport="$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')"
python3 "$root/stubs/routefinder/routefinder.py" "$rfport" & rfpid=$!
( while kill -0 $$ 2>/dev/null; do sleep 2; done; kill $rfpid ) &
sed -i "s#key=\"RouteFinderUrl\" value=\"[^\"]*\"#key=\"RouteFinderUrl\" value=\"http://127.0.0.1:$rfport/free/\"#" "$out/BellaRia.exe.config"
# the airports of the stand-in scenery (stubs/sim/scenery.json), which the simulator stand-in knows
export BELLARIA_SIM_AIRPORTS="${BELLARIA_SIM_AIRPORTS:-$(python3 -c 'import json, sys; print(";".join("%s=%s,%s,%s" % (a["icao"], a["lat"], a["lon"], a["alt_ft"]) for a in json.load(open(sys.argv[1]))["airports"]))' "$root/stubs/sim/scenery.json")}"
cd "$out"
if [ -n "${DISPLAY:-}" ]; then exec mono BellaRia.exe; else exec xvfb-run -a -s "-screen 0 1400x900x24" mono BellaRia.exe; fi
