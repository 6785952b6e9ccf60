# Bilan de mon ordinateur : l'état du PC, sujet par sujet. Avec -Auto, l'entretien de la semaine :
# la réparation, puis l'envoi du bilan au suivi quand l'ordinateur y est relié.
# fenetre.ps1 et pouls.ps1 reprennent ses fonctions en le chargeant (dot-source).
param([switch]$Auto)
[Console]::OutputEncoding = [Text.Encoding]::UTF8
$Local = [Environment]::GetFolderPath('LocalApplicationData')
$Suivi = Join-Path $Local 'FenbeTix\Entretien\suivi.json'

# Un sujet du bilan : bon ou à voir, avec un court détail.
function Sujet($nom, $bon, $detail) {
    [pscustomobject]@{ Sujet = $nom; Etat = $(if ($bon) { 'bon' } else { 'à voir' }); Detail = $detail }
}

# Part de la mémoire utilisée, en %.
function MemoireUtilisee($os) { [math]::Round(100 - 100 * $os.FreePhysicalMemory / $os.TotalVisibleMemorySize) }

# Lecteurs fixes prêts, avec leur espace libre (en % et en Go).
function Disques {
    [IO.DriveInfo]::GetDrives() | Where-Object { $_.DriveType -eq 'Fixed' -and $_.IsReady } | ForEach-Object {
        [pscustomobject]@{ Nom = $_.Name; Libre = [math]::Round(100 * $_.AvailableFreeSpace / $_.TotalSize)
            Go = [math]::Round($_.AvailableFreeSpace / 1GB) }
    }
}

# Antivirus du Centre de sécurité : bon quand l'un est actif (0x1000) et à jour (0x10 éteint).
function Antivirus {
    $produits = @(Get-CimInstance -Namespace root/SecurityCenter2 -ClassName AntiVirusProduct)
    $bons = @($produits | Where-Object { ($_.productState -band 0x1000) -and -not ($_.productState -band 0x10) })
    $noms = ($produits | ForEach-Object { $_.displayName }) -join ', '
    if (-not $noms) { $noms = 'Aucun antivirus' }
    Sujet 'Antivirus' ($bons.Count -gt 0) $noms
}

# Sites autorisés (réglage 1) à afficher des notifications dans Chrome et Edge.
function SitesNotifications {
    foreach ($navigateur in 'Google\Chrome', 'Microsoft\Edge') {
        $preferences = Join-Path $Local "$navigateur\User Data\Default\Preferences"
        if (-not (Test-Path -LiteralPath $preferences)) { continue }
        $sites = (Get-Content -LiteralPath $preferences -Raw -Encoding UTF8 | ConvertFrom-Json).profile.content_settings.exceptions.notifications
        if ($sites) { $sites.PSObject.Properties | Where-Object { $_.Value.setting -eq 1 } | ForEach-Object { $_.Name.Split(',')[0] } }
    }
}

# Le bilan : un sujet par ligne.
function Bilan {
    $os = Get-CimInstance Win32_OperatingSystem
    Sujet 'Windows' $true "$($os.Caption) ($($os.Version))"
    Antivirus
    $disques = @(Disques)
    Sujet 'Disque' (-not ($disques | Where-Object { $_.Libre -lt 10 })) (($disques | ForEach-Object { "$($_.Nom) $($_.Libre) % libre ($($_.Go) Go)" }) -join ', ')
    $memoire = MemoireUtilisee $os
    Sujet 'Mémoire' ($memoire -le 90) "$([math]::Round($os.TotalVisibleMemorySize / 1MB)) Go, $memoire % utilisée"
    $demarrage = @(Get-CimInstance Win32_StartupCommand).Count
    Sujet 'Démarrage' ($demarrage -le 10) "$demarrage programme(s) au démarrage"
    $depuis = (Get-Date).AddDays(-7)
    $plantages = @(Get-WinEvent -FilterHashtable @{ LogName = 'Application'; Id = 1000; StartTime = $depuis } -ErrorAction SilentlyContinue).Count
    $redemarrages = @(Get-WinEvent -FilterHashtable @{ LogName = 'System'; Id = 41; StartTime = $depuis } -ErrorAction SilentlyContinue).Count
    Sujet 'Plantages' ($plantages + $redemarrages -eq 0) "$plantages plantage(s) d'application, $redemarrages redémarrage(s) imprévu(s) en 7 jours"
    Sujet 'Logiciels' $true "$(@(Get-CimInstance Win32_InstalledWin32Program).Count) programmes installés"
    $sites = @(SitesNotifications)
    Sujet 'Notifications' ($sites.Count -eq 0) (@("$($sites.Count) site(s) autorisé(s)") + $sites -join ', ')
}

# Réparation : supprime les fichiers temporaires de plus de 7 jours (ceux qui résistent restent).
function Reparer {
    $nombre = 0; $octets = 0; $limite = (Get-Date).AddDays(-7)
    $vieux = Get-ChildItem -LiteralPath ([IO.Path]::GetTempPath()) -File -Recurse -Force -ErrorAction SilentlyContinue |
        Where-Object { $_.LastWriteTime -lt $limite }
    foreach ($fichier in $vieux) {
        try { Remove-Item -LiteralPath $fichier.FullName -Force -ErrorAction Stop; $nombre++; $octets += $fichier.Length } catch { }
    }
    Sujet 'Réparations' $true "$nombre fichier(s) temporaire(s) supprimé(s), $([math]::Round($octets / 1MB, 1)) Mo"
}

# Le code de liaison au suivi, ou rien quand l'ordinateur n'y est pas relié.
function CodeSuivi {
    if (Test-Path -LiteralPath $Suivi) { (Get-Content -LiteralPath $Suivi -Raw -Encoding UTF8 | ConvertFrom-Json).code }
}

# Envoie un rapport au suivi (<adresse>/<chemin>) et termine : 0 envoyé ou pas de suivi, 1 en échec.
function Envoyer($chemin, $rapport) {
    $code = CodeSuivi
    if (-not $code) { "Version gratuite : pas de suivi, rien n'est envoyé."; exit 0 }
    $adresse = $env:SUIVI_ADRESSE
    if (-not $adresse) { $adresse = 'https://www.suivi-ordinateur.example/suivi' }
    $rapport.code = $code
    $rapport.ordinateur = [Environment]::MachineName
    $rapport.date = (Get-Date).ToString('o')
    try {
        [Net.ServicePointManager]::SecurityProtocol = 'Tls12'
        $corps = [Text.Encoding]::UTF8.GetBytes(($rapport | ConvertTo-Json -Depth 4))
        $null = Invoke-RestMethod -Method Post -Uri "$adresse/$chemin" -ContentType 'application/json; charset=utf-8' -Body $corps -UseBasicParsing
    }
    catch { "Erreur : l'envoi au suivi a échoué ($($_.Exception.Message))."; exit 1 }
    'Envoyé au suivi.'
    exit 0
}

if ($MyInvocation.InvocationName -ne '.') {
    $reparation = @(if ($Auto) { Reparer }) # d'abord la réparation, puis la mesure
    $sujets = @(Bilan) + $reparation
    $sujets | ForEach-Object { '{0} : {1} — {2}' -f $_.Sujet, $_.Etat, $_.Detail }
    if ($Auto) { Envoyer 'bilan' ([ordered]@{ sujets = $sujets }) }
    exit 0
}
