#!/usr/bin/env bash
# Construit les deux programmes avec mcs (Mono) dans build/.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p build
mcs -nologo -target:winexe -out:"build/Bilan de mon ordinateur.exe" src/Bilan/bilan.exe.cs
# L'installateur embarque installer.ps1, le Bilan et ses scripts, chacun sous son nom.
ressources=(-resource:src/Installateur/installer.ps1,installer.ps1
  "-resource:build/Bilan de mon ordinateur.exe,Bilan de mon ordinateur.exe")
for f in src/Bilan/*.ps1; do
  [ -e "$f" ] && ressources+=("-resource:$f,$(basename "$f")")
done
mcs -nologo -target:winexe -r:System.Windows.Forms.dll -r:System.Drawing.dll \
  -out:build/Installateur.exe "${ressources[@]}" src/Installateur/Program.cs
