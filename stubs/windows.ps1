# Stand-in pour Windows : définit les commandes Windows que les scripts appellent et que pwsh sous Linux
# n'a pas, chacune faisant son travail sur cette machine, puis exécute le script (premier argument)
# avec les autres arguments et rend son code de sortie.
$windows = Join-Path $HOME '.windows'
$null = New-Item -ItemType Directory -Force $windows

# WScript.Shell : un raccourci enregistré est un petit fichier qui nomme sa cible.
function New-Object {
    if ($args[0] -ne '-ComObject') { return Microsoft.PowerShell.Utility\New-Object @args }
    $shell = [pscustomobject]@{}
    $shell | Add-Member ScriptMethod CreateShortcut {
        param($chemin)
        $raccourci = [pscustomobject]@{ Chemin = $chemin; TargetPath = '' }
        $raccourci | Add-Member ScriptMethod Save { Set-Content -LiteralPath $this.Chemin "cible=$($this.TargetPath)" }
        $raccourci
    }
    $shell
}

# Valeur qui suit une option dans les arguments.
function Valeur($arguments, $option) { $arguments[[array]::IndexOf($arguments, $option) + 1] }

# schtasks.exe : les tâches sont gardées dans un fichier, une ligne par tâche.
function schtasks.exe {
    $fichier = Join-Path $windows 'taches.txt'
    $taches = @(Get-Content -LiteralPath $fichier -ErrorAction SilentlyContinue)
    $nom = Valeur $args '/TN'
    $autres = @($taches | Where-Object { $_.Split("`t")[0] -ne $nom })
    $global:LASTEXITCODE = 0
    if ($args[0] -eq '/Create') { $autres += "$nom`t$(Valeur $args '/SC')`t$(Valeur $args '/TR')" }
    elseif ($autres.Count -eq $taches.Count) { $global:LASTEXITCODE = 1; return Write-Error "La tâche $nom n'existe pas." -ErrorAction Continue }
    Set-Content -LiteralPath $fichier $autres
    "Opération réussie : $nom"
}

# winget : garde les identifiants installés ; un déjà installé répond 0x8A15002B comme winget.
function winget {
    $fichier = Join-Path $windows 'winget.txt'
    $id = Valeur $args '--id'
    $global:LASTEXITCODE = 0
    if (@(Get-Content -LiteralPath $fichier -ErrorAction SilentlyContinue) -contains $id) { $global:LASTEXITCODE = -1978335189; return }
    Add-Content -LiteralPath $fichier $id
}

# Get-CimInstance : les classes que les scripts demandent, lues sur cette machine.
function Get-CimInstance {
    param([Parameter(Position = 0)] [string]$ClassName, [string]$Namespace)
    switch ($ClassName) {
        'Win32_OperatingSystem' {
            $systeme = Get-Content /etc/os-release -Raw | ConvertFrom-StringData
            $memoire = @{}
            Get-Content /proc/meminfo | ForEach-Object { $nom, $valeur = $_ -split ':\s+'; $memoire[$nom] = [long]($valeur -replace ' kB') }
            [pscustomobject]@{ Caption = $systeme.PRETTY_NAME.Trim('"'); Version = Get-Content /proc/sys/kernel/osrelease
                TotalVisibleMemorySize = $memoire.MemTotal; FreePhysicalMemory = $memoire.MemAvailable }
        }
        'Win32_Processor' {
            $charge = [double](Get-Content /proc/loadavg).Split(' ')[0]
            [pscustomobject]@{ LoadPercentage = [math]::Min(100, [int](100 * $charge / [Environment]::ProcessorCount)) }
        }
        'Win32_StartupCommand' {
            Get-ChildItem "$HOME/.config/autostart" -Filter *.desktop -ErrorAction SilentlyContinue | ForEach-Object { [pscustomobject]@{ Name = $_.BaseName } }
        }
        'Win32_InstalledWin32Program' { dpkg-query -W -f '${Package}\n' | ForEach-Object { [pscustomobject]@{ Name = $_ } } }
        'AntiVirusProduct' {
            # ClamAV s'il est installé : actif (0x1000) quand clamd tourne, pas à jour (0x10) sans signatures de la semaine.
            if ("$(dpkg-query -W -f '${Status}' clamav 2>$null)" -notmatch 'ok installed') { return }
            $etat = 0
            if (Get-Process clamd -ErrorAction SilentlyContinue) { $etat += 0x1000 }
            if (-not (Get-ChildItem /var/lib/clamav -ErrorAction SilentlyContinue | Where-Object LastWriteTime -gt (Get-Date).AddDays(-7))) { $etat += 0x10 }
            [pscustomobject]@{ displayName = 'ClamAV'; productState = $etat }
        }
    }
}

# Get-WinEvent : pas de journal d'événements Windows ici, donc aucun événement.
function Get-WinEvent { }

$arguments = @($args | Select-Object -Skip 1)
& $args[0] @arguments
exit $LASTEXITCODE
