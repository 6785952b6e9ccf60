# La fenêtre du Bilan (Windows PowerShell, -STA) : une ligne par sujet d'un bilan fait à l'ouverture,
# et l'état du suivi.
. (Join-Path $PSScriptRoot 'bilan.ps1')
Add-Type -AssemblyName System.Windows.Forms, System.Drawing
$Texte = [Drawing.ColorTranslator]::FromHtml('#eef3f9')
$Doux = [Drawing.ColorTranslator]::FromHtml('#c6d2e2')
$Couleurs = @{ 'bon' = [Drawing.ColorTranslator]::FromHtml('#4ade80'); 'à voir' = [Drawing.ColorTranslator]::FromHtml('#fdba74') }

$fenetre = New-Object Windows.Forms.Form -Property @{
    Text = 'Bilan de mon ordinateur'; Size = New-Object Drawing.Size(760, 620); StartPosition = 'CenterScreen'
    BackColor = [Drawing.ColorTranslator]::FromHtml('#0a1128'); ForeColor = $Texte; Font = New-Object Drawing.Font('Segoe UI', 12)
}
$panneau = New-Object Windows.Forms.FlowLayoutPanel -Property @{
    Dock = 'Fill'; FlowDirection = 'TopDown'; WrapContents = $false; AutoScroll = $true
    Padding = New-Object Windows.Forms.Padding(36, 26, 36, 20)
}
$fenetre.Controls.Add($panneau)

# Ajoute une ligne de texte à la fenêtre.
function Ligne($texte, $couleur, $taille = 12, $style = 'Regular') {
    $panneau.Controls.Add((New-Object Windows.Forms.Label -Property @{
        Text = $texte; ForeColor = $couleur; Font = New-Object Drawing.Font('Segoe UI', $taille, [Drawing.FontStyle]$style)
        AutoSize = $true; MaximumSize = New-Object Drawing.Size(660, 0); Margin = New-Object Windows.Forms.Padding(0, 8, 0, 0)
    }))
}

Ligne 'Bilan de mon ordinateur' $Texte 24 'Bold'
foreach ($sujet in Bilan) { Ligne "$($sujet.Sujet) : $($sujet.Etat) — $($sujet.Detail)" $Couleurs[$sujet.Etat] }
$code = CodeSuivi
if ($code) { Ligne "Suivi actif (code $code) : le bilan part chaque semaine chez Talmera." $Doux 11 }
else { Ligne 'Version gratuite : pas de suivi.' $Doux 11 }
[void]$fenetre.ShowDialog()
