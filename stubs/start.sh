#!/usr/bin/env bash
# START COMMAND for the stand-in host: stubs/start.sh SelraRex|ValteNor [arguments...]
# Sets the Windows environment of the stand-in machine in $WINDOWS_STANDIN (default ./standin),
# gives the run its own machine certificate store, hosts file and host name (private namespaces),
# and runs the program under Xvfb with Mono.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
top=$(dirname "$here")
program=${1:?usage: stubs/start.sh SelraRex|ValteNor [arguments...]}
shift
case "$program" in
  SelraRex) exe="$top/SelraRex/bin/Debug/net48/SelraRex.exe" ;;
  ValteNor) exe="$top/ValteNor/bin/Debug/net48/ValteNor.exe" ;;
  *) echo "unknown program: $program" >&2; exit 2 ;;
esac
export WINDOWS_STANDIN=$(mkdir -p "${WINDOWS_STANDIN:-$PWD/standin}" && cd "${WINDOWS_STANDIN:-$PWD/standin}" && pwd)
m=$WINDOWS_STANDIN
export Computername=${Computername:-STANDIN-PC}
export SystemDrive=${SystemDrive:-$m/C:}
export WINDIR=${WINDIR:-$SystemDrive/Windows}
# STANDIN_WINDOWS_BITS=32 makes a 32-bit Windows: no "ProgramFiles(x86)" in the environment.
export STANDIN_WINDOWS_BITS=${STANDIN_WINDOWS_BITS:-64}
if [ "$STANDIN_WINDOWS_BITS" = 32 ]; then export ProgramFiles="$SystemDrive/Program Files"; else export ProgramFiles="$SystemDrive/Program Files (x86)"; fi
export TMPDIR="$m/Temp" HOME="$m/Users/$Computername" XDG_CONFIG_HOME="$m/Users/$Computername/.config"
export MONO_IOMAP=all MONO_REGISTRY_PATH="$m/mono-registry"
mkdir -p "$TMPDIR" "$HOME" "$WINDIR" "$m/machine-certs" "$MONO_REGISTRY_PATH" /usr/share/.mono
printf '127.0.0.1 localhost deploy-cloud.example certs.example\n' > "$m/hosts"

# The stand-in servers (stubs/servers.py, stubs/sqlserver.py), started when they are not running yet.
export STANDIN_SERVERS=${STANDIN_SERVERS:-/tmp/standin-servers}
up() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }
serve() {  # serve SCRIPT PORT: the script's servers are ready when PORT answers
  up "$2" && return
  mkdir -p "$STANDIN_SERVERS"
  setsid /usr/bin/python3 "$here/$1" >>"$STANDIN_SERVERS/${1%.py}.log" 2>&1 </dev/null &
  for _ in $(seq 100); do up "$2" && break; sleep 0.1; done
}
serve servers.py 80
serve sqlserver.py 14330
# Mono trusts the stand-in's root CA, which signs the HTTPS certificate.
root="$STANDIN_SERVERS/ca/SOLMEREN-Standin-Root.pem"
trust="$XDG_CONFIG_HOME/.mono/new-certs/Trust"
mkdir -p "$trust"
cp "$root" "$trust/$(openssl x509 -hash -noout -in "$root").0"
exec unshare -m -u bash -c '
  hostname "$Computername"; domainname ""
  mount --bind "$WINDOWS_STANDIN/machine-certs" /usr/share/.mono
  mount --bind "$WINDOWS_STANDIN/hosts" /etc/hosts
  exe=$1; shift
  [ "$STANDIN_WINDOWS_BITS" = 32 ] && exec xvfb-run -a mono "$exe" "$@"
  exec xvfb-run -a env "ProgramFiles(x86)=$ProgramFiles" mono "$exe" "$@"' start "$exe" "$@"
