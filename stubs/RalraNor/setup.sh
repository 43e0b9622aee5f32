#!/bin/sh
# Stand-in for the CARMA installer's part that RalraNor needs: the registry value
# HKLM\Software\BRIRARIA\CARMA InstallPath (Mono keeps HKLM in values.xml files under
# $MONO_REGISTRY_PATH, by default /etc/mono/registry), the install folder with Service/modules,
# and the common CARMA folder (CommonApplicationData\CARMA; /usr/share/CARMA under Mono).
# Usage: setup.sh [install path]   (default /opt/carma; run as root for the default places)
set -e
install="${1:-/opt/carma}"
key="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/software/briraria/carma"
mkdir -p "$key" "$install/Service/modules" /usr/share/CARMA
printf '<values>\n  <value name="InstallPath" type="string">%s</value>\n</values>\n' "$install" > "$key/values.xml"
