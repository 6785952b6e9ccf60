# Installe le Bilan de mon ordinateur pour la personne connectée ; une ligne par étape.
param([string]$Code, [switch]$Accord, [switch]$AideDistance)
[Console]::OutputEncoding = [Text.Encoding]::UTF8
# Une erreur d'une commande arrête l'installation (pas celles des programmes, lues par leur code).
$PSDefaultParameterValues = @{ '*:ErrorAction' = 'Stop' }
$DejaInstalle = -1978335189 # 0x8A15002B : winget, déjà installé et à jour

try {
    if ($Code -and -not $Accord) { throw "Le suivi demande l'accord de la personne : rien n'est installé." }
    $entretien = Join-Path ([Environment]::GetFolderPath('LocalApplicationData')) 'FenbeTix\Entretien'
    $programme = Join-Path $entretien 'programme'
    $exe = Join-Path $programme 'Bilan de mon ordinateur.exe'

    'Copie du programme...'
    $null = New-Item -ItemType Directory -Force $programme
    Get-ChildItem -LiteralPath $PSScriptRoot -File | Where-Object Name -ne 'installer.ps1' |
        Copy-Item -Destination $programme -Force

    'Raccourci sur le bureau...'
    $bureau = [Environment]::GetFolderPath('Desktop')
    $raccourci = (New-Object -ComObject WScript.Shell).CreateShortcut((Join-Path $bureau 'Bilan de mon ordinateur.lnk'))
    $raccourci.TargetPath = $exe
    $raccourci.Save()

    $suivi = Join-Path $entretien 'suivi.json'
    $taches = [ordered]@{ 'FenbeTix Bilan' = '/auto', 'WEEKLY', 1; 'FenbeTix Pouls' = '/pouls', 'MINUTE', 5 }
    if ($Code) {
        "Liaison au suivi (code $Code)..."
        @{ code = $Code; accord = (Get-Date).ToString('o') } | ConvertTo-Json | Set-Content -LiteralPath $suivi -Encoding UTF8
        foreach ($nom in $taches.Keys) {
            $argument, $frequence, $pas = $taches[$nom]
            schtasks.exe /Create /F /TN $nom /SC $frequence /MO $pas /TR "\`"$exe\`" $argument" | Out-Null
            if ($LASTEXITCODE) { throw "La tâche « $nom » n'a pas pu être créée." }
        }
    }
    else {
        'Version gratuite : pas de suivi.'
        Remove-Item -LiteralPath $suivi -ErrorAction SilentlyContinue
        foreach ($nom in $taches.Keys) { schtasks.exe /Delete /F /TN $nom 2>$null | Out-Null }
    }

    if ($AideDistance) {
        "Installation de l'aide à distance..."
        winget install --exact --id RustDesk.RustDesk --silent --accept-package-agreements --accept-source-agreements | Out-Null
        if ($LASTEXITCODE -and $LASTEXITCODE -ne $DejaInstalle) { throw "L'aide à distance n'a pas pu être installée (code $LASTEXITCODE)." }
    }
    'Terminé.'
    exit 0
}
catch {
    "Erreur : $($_.Exception.Message)"
    exit 1
}
