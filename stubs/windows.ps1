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

$arguments = @($args | Select-Object -Skip 1)
& $args[0] @arguments
exit $LASTEXITCODE
