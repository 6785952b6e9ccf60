# Pouls : l'état en direct (processeur, mémoire, disque, antivirus), envoyé au suivi toutes les 5 minutes.
. (Join-Path $PSScriptRoot 'bilan.ps1')
$os = Get-CimInstance Win32_OperatingSystem
$pouls = [ordered]@{
    processeur = [math]::Round((Get-CimInstance Win32_Processor | Measure-Object LoadPercentage -Average).Average)
    memoire = MemoireUtilisee $os
    disque = (Disques | Measure-Object Libre -Minimum).Minimum
    antivirus = (Antivirus).Etat
}
$pouls.GetEnumerator() | ForEach-Object { '{0} : {1}' -f $_.Key, $_.Value }
Envoyer 'pouls' $pouls
