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
# its loaded aircraft (stubs/sim/SimObjects/Airplanes/StandIn User) and the global cameras.cfg,
# copied once to where the program reads and patches it (roaming application data, Microsoft/FSX)
export BELLARIA_SIM_AIRCRAFT_FILE="${BELLARIA_SIM_AIRCRAFT_FILE:-$root/stubs/sim/SimObjects/Airplanes/StandIn User/aircraft.cfg}"
cameras="${XDG_CONFIG_HOME:-$HOME/.config}/Microsoft/FSX/cameras.cfg"
if [ ! -e "$cameras" ]; then mkdir -p "$(dirname "$cameras")"; cp "$root/stubs/sim/cameras.cfg" "$cameras"; fi
# the desktop opener that Process.Start hands web addresses to: a stand-in that records them
export PATH="$root/stubs/opener:$PATH"
cd "$out"
if [ -n "${DISPLAY:-}" ]; then exec mono BellaRia.exe; else exec xvfb-run -a -s "-screen 0 1400x900x24" mono BellaRia.exe; fi
