#!/usr/bin/env bash
# Stand-in for the simulator's install (the simulator is a host this machine lacks): registers this
# folder (stubs/sim) as the install folder and writes the files the program's SceneryFinder,
# Simulator and SimObjectFinder read, where they read them:
#   - the registry value SetupPath of HKLM\SOFTWARE\Microsoft\Microsoft Games\Flight Simulator\10.0
#     in Mono's emulated registry (${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/...,
#     one folder per key in lower case, values in values.xml);
#   - FSX.cfg ([Main] SimObjectPaths.n = the SimObjects folders of stubs/sim/SimObjects) and
#     add-ons.cfg (the add-on package stubs/sim/Addons/BellaRia Airfields) in the roaming
#     application-data folder, which Mono takes from $XDG_CONFIG_HOME or ~/.config: <it>/Microsoft/FSX;
#   - scenery.cfg (the scenery area Scenery/BellaRia, relative to the install folder) in the common
#     application-data folder, which is /usr/share under Mono: /usr/share/Microsoft/FSX;
#   - the BGL scenery files, written by make_bgl.py from scenery.json.
# Usage: stubs/sim/setup.sh   (run with the HOME / XDG_CONFIG_HOME / MONO_REGISTRY_PATH of the run)
set -euo pipefail
sim="$(cd "$(dirname "$0")" && pwd)"
python3 "$sim/make_bgl.py" "$sim/scenery.json" "$sim"

key="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/microsoft/microsoft games/flight simulator/10.0"
mkdir -p "$key"
cat > "$key/values.xml" <<XML
<values>
<value name="SetupPath"
type="string">$sim</value>
</values>
XML

roaming="${XDG_CONFIG_HOME:-$HOME/.config}/Microsoft/FSX"
mkdir -p "$roaming"
{
  echo "[Main]"
  i=0
  for d in Airplanes Rotorcraft GroundVehicles Boats Misc Animals; do
    echo "SimObjectPaths.$i=SimObjects/$d"
    i=$((i + 1))
  done
  echo
  echo "[DISPLAY]"
  echo "TEXTURE_BANDWIDTH_MULT=40"
} > "$roaming/FSX.cfg"
cat > "$roaming/add-ons.cfg" <<CFG
[Package.0]
Path=$sim/Addons/BellaRia Airfields
Title=BellaRia Airfields
Active=TRUE
Required=FALSE
CFG

common="/usr/share/Microsoft/FSX"
mkdir -p "$common"
cat > "$common/scenery.cfg" <<CFG
[General]
Title=FS World
Description=FS Scenery Data
Clean_on_Exit=TRUE

[Area.001]
Title=Default Terrain
Local=Scenery/World
Layer=1
Active=TRUE
Required=TRUE

[Area.002]
Title=BellaRia Stand-in Airports
Local=Scenery/BellaRia
Layer=2
Active=TRUE
Required=FALSE
CFG
