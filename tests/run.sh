#!/usr/bin/env bash
# Tests de bout en bout : construit, puis lance chaque travail depuis son propre départ, sous Xvfb,
# dans un HOME et un TMPDIR temporaires. Affiche « N passed, N failed ».
set -u
[ -n "${DISPLAY:-}" ] || exec xvfb-run -a -s '-screen 0 1024x768x24' "$0" "$@"
racine="$(cd "$(dirname "$0")/.." && pwd)"
"$racine/build.sh" || exit 1
export PATH="$racine/stubs:$racine/.outils:$PATH" HOME="$(mktemp -d)"
export TMPDIR="$HOME/tmp"
unset XDG_DATA_HOME XDG_CONFIG_HOME
mkdir -p "$HOME/Desktop" "$TMPDIR"
trap 'rm -rf "$HOME"' EXIT
entretien="$HOME/.local/share/FenbeTix/Entretien"
installateur="$racine/build/Installateur.exe"
reussis=0 rates=0

verifie() { # verifie "ce qui est vérifié" commande...
  if "${@:2}"; then reussis=$((reussis + 1)); else rates=$((rates + 1)); echo "ÉCHEC : $1"; fi
}

# Attend une fenêtre par son titre exact et rend son numéro.
fenetre() {
  for _ in $(seq 60); do xdotool search --name "^$1\$" 2>/dev/null | head -1 | grep . && return; sleep 1; done
  return 1
}

# Installation silencieuse : valide la boîte de message du résultat, rend le code de sortie.
silencieuse() {
  mono "$installateur" "$@" & local pid=$!
  local w; w=$(fenetre 'Bilan de mon ordinateur') && xdotool windowfocus --sync "$w" && sleep 1 && xdotool key Return
  wait $pid
}

silencieuse -Code TEST-1
verifie "un code sans accord est refusé" test $? = 1
verifie "rien n'est installé sans accord" test ! -e "$entretien"

silencieuse -Code TEST-1 -Accord -AideDistance
verifie "installation silencieuse reliée" test $? = 0
verifie "programme installé" test -f "$entretien/programme/Bilan de mon ordinateur.exe"
verifie "raccourci sur le bureau" grep -q "programme/Bilan de mon ordinateur.exe" "$HOME/Desktop/Bilan de mon ordinateur.lnk"
verifie "suivi.json avec le code" grep -q '"code": "TEST-1"' "$entretien/suivi.json"
verifie "tâche /auto hebdomadaire" grep -q "WEEKLY.*exe.* /auto" "$HOME/.windows/taches.txt"
verifie "tâche /pouls" grep -q "MINUTE.*exe.* /pouls" "$HOME/.windows/taches.txt"
verifie "aide à distance installée" grep -qx RustDesk.RustDesk "$HOME/.windows/winget.txt"

silencieuse -AideDistance
verifie "réinstallation sans code (aide déjà là)" test $? = 0
verifie "suivi arrêté : plus de suivi.json" test ! -e "$entretien/suivi.json"
verifie "suivi arrêté : plus de tâches" test ! -s "$HOME/.windows/taches.txt"

# Installation depuis la fenêtre : code, accord, bouton, puis « Ouvrir le Bilan » au succès.
mono "$installateur" & pid=$!
w=$(fenetre 'Installer le Bilan de mon ordinateur') && xdotool windowfocus --sync "$w" && sleep 1 &&
  xdotool type 'fen-2' && xdotool key Tab space Tab Tab space
verifie "fenêtre : « Ouvrir le Bilan » au succès" fenetre 'Ouvrir le Bilan' >/dev/null
verifie "fenêtre : relié avec le code" grep -q '"code": "FEN-2"' "$entretien/suivi.json"
kill $pid

echo "$reussis passed, $rates failed"
[ "$rates" = 0 ]
