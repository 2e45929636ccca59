#!/usr/bin/env bash
# Stand-in for the EnergyPlus installation: publishes stubs/EnergyPlus as one executable file
# (framework-dependent, single file, so it runs alone once Simulador copies it into a run folder)
# and installs it as RunEPDLL.exe, with Energy+.idd, in <LocalApplicationData>/SyraTix/EnergyPlus/.
#
# Usage: stubs/EnergyPlus/install.sh [LocalApplicationData folder]
# Default folder: the one .NET gives for LocalApplicationData ($XDG_DATA_HOME, else ~/.local/share).
# The executable finds the .NET runtime in /usr/share/dotnet or through DOTNET_ROOT.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
lad="${1:-${XDG_DATA_HOME:-$HOME/.local/share}}"
dest="$lad/SyraTix/EnergyPlus"
case "$(uname -m)" in aarch64|arm64) rid=linux-arm64 ;; *) rid=linux-x64 ;; esac
out="$(mktemp -d)"
trap 'rm -rf "$out"' EXIT
dotnet publish "$here/EnergyPlus.csproj" -c Release -r "$rid" --self-contained false \
  -p:PublishSingleFile=true -p:DebugType=none -o "$out" --nologo -v quiet -clp:ErrorsOnly
mkdir -p "$dest"
exe="$out/RunEPDLL"; [ -f "$exe.exe" ] && exe="$exe.exe"   # the app host has no extension except on Windows
install -m 755 "$exe" "$dest/RunEPDLL.exe"
cp "$here/Energy+.idd" "$dest/Energy+.idd"
echo "EnergyPlus stand-in installed: $dest/RunEPDLL.exe"
