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

# Attend une fenêtre affichée, par son titre exact, et rend son numéro.
fenetre() {
  for _ in $(seq 60); do xdotool search --onlyvisible --name "^$1\$" 2>/dev/null | head -1 | grep . && return; sleep 1; done
  return 1
}

# Installation silencieuse : valide la boîte de message du résultat, rend le code de sortie.
silencieuse() {
  mono "$installateur" "$@" & local pid=$!
  for _ in $(seq 60); do
    sleep 1
    kill -0 $pid 2>/dev/null || break
    xdotool search --onlyvisible --name '^Bilan de mon ordinateur$' windowfocus --sync key Return 2>/dev/null
  done
  kill $pid 2>/dev/null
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

silencieuse -Code 'TEST-3\' -Accord
verifie "code finissant par \\ : relié avec ce code" grep -qF '"code": "TEST-3\\"' "$entretien/suivi.json"

# Installation depuis la fenêtre : code, accord, bouton, puis « Ouvrir le Bilan » au succès.
mono "$installateur" & pid=$!
w=$(fenetre 'Installer le Bilan de mon ordinateur') && xdotool windowfocus --sync "$w" && sleep 1 &&
  xdotool type 'fen-2' && xdotool key Tab space Tab Tab space
verifie "fenêtre : « Ouvrir le Bilan » au succès" fenetre 'Ouvrir le Bilan' >/dev/null
verifie "fenêtre : relié avec le code" grep -q '"code": "FEN-2"' "$entretien/suivi.json"
kill $pid

# Le Bilan installé (relié par la fenêtre), face au stand-in du serveur du suivi.
port=$((20000 + RANDOM % 10000))
export SUIVI_ADRESSE="http://127.0.0.1:$port/suivi"
mkdir "$HOME/recu"
setsid pwsh -NoProfile -File "$racine/stubs/suivi.ps1" -Port $port -Dossier "$HOME/recu" >/dev/null & serveur=$!
for _ in $(seq 60); do (echo >"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.5; done
bilan="$entretien/programme/Bilan de mon ordinateur.exe"
touch -d '10 days ago' "$TMPDIR/vieux.tmp"
touch "$TMPDIR/neuf.tmp"
chrome="$HOME/.local/share/Google/Chrome/User Data/Default"
mkdir -p "$chrome"
echo '{"profile":{"content_settings":{"exceptions":{"notifications":{
  "https://permis.example:443,*":{"setting":1},"https://bloque.example:443,*":{"setting":2}}}}}}' >"$chrome/Preferences"

mono "$bilan" /auto >/dev/null
verifie "/auto relié" test $? = 0
verifie "/auto : un bilan reçu avec le code" test "$(grep -c '"code":"FEN-2"' "$HOME/recu/bilan.jsonl")" = 1
verifie "/auto : neuf sujets" test "$(grep -o '"Sujet"' "$HOME/recu/bilan.jsonl" | wc -l)" = 9
verifie "/auto : notifications à voir, un site" grep -qF \
  '"Sujet":"Notifications","Etat":"à voir","Detail":"1 site(s) autorisé(s), https://permis.example:443"' "$HOME/recu/bilan.jsonl"
verifie "/auto : vieux fichier temporaire supprimé" test ! -e "$TMPDIR/vieux.tmp"
verifie "/auto : fichier temporaire récent gardé" test -e "$TMPDIR/neuf.tmp"

mono "$bilan" /pouls >/dev/null
verifie "/pouls relié" test $? = 0
verifie "/pouls : les quatre mesures" grep -Eq \
  '"processeur":[0-9.]+,"memoire":[0-9.]+,"disque":[0-9.]+,"antivirus":"(bon|à voir)","code":"FEN-2"' "$HOME/recu/pouls.jsonl"
mono "$bilan" /pouls 'C:\Dossier\' >/dev/null
verifie "/pouls : argument finissant par \\ transmis" test $? = 0
kill -- -$serveur
wait $serveur 2>/dev/null
mono "$bilan" /pouls >/dev/null
verifie "/pouls, serveur arrêté : échec" test $? = 1

echo "$reussis passed, $rates failed"
[ "$rates" = 0 ]
