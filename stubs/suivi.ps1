# Stand-in pour le serveur du suivi : écoute sur 127.0.0.1:<Port>/suivi ; chaque rapport valide (JSON avec
# un code) envoyé à /bilan ou /pouls devient une ligne de bilan.jsonl ou pouls.jsonl dans <Dossier> (200) ;
# tout le reste reçoit 400.
param([int]$Port = 8765, [string]$Dossier = '.')
$ecoute = New-Object Net.HttpListener
$ecoute.Prefixes.Add("http://127.0.0.1:$Port/suivi/")
$ecoute.Start()
"Suivi à l'écoute : SUIVI_ADRESSE=http://127.0.0.1:$Port/suivi"
while ($true) {
    $contexte = $ecoute.GetContext()
    $type = $contexte.Request.Url.Segments[-1]
    $contexte.Response.StatusCode = 400
    try {
        $rapport = (New-Object IO.StreamReader($contexte.Request.InputStream, [Text.Encoding]::UTF8)).ReadToEnd() | ConvertFrom-Json
        if ($type -in 'bilan', 'pouls' -and $contexte.Request.HttpMethod -eq 'POST' -and $rapport.code) {
            Add-Content -LiteralPath (Join-Path $Dossier "$type.jsonl") ($rapport | ConvertTo-Json -Compress -Depth 5) -Encoding utf8
            $contexte.Response.StatusCode = 200
        }
    }
    catch { }
    $contexte.Response.Close()
}
