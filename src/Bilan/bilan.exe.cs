using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

// Exécutable du bilan : il exécute la même logique
// dans le powershell.exe installé sur le PC.
static class Lanceur
{
    // Entoure d'un seul jeu de guillemets : des guillemets imbriqués cassent
    // l'analyse des arguments de Windows. On retire donc les guillemets du texte, et on double
    // les barres obliques inverses finales, qui échapperaient sinon le guillemet fermant.
    static string Guillemets(string a) { return "\"" + Regex.Replace(a.Replace("\"", ""), @"\\+\z", "$0$0") + "\""; }

    [STAThread]
    static int Main(string[] args)
    {
        string dossier = AppDomain.CurrentDomain.BaseDirectory;
        bool auto = args.Length > 0 && args[0].Equals("/auto", StringComparison.OrdinalIgnoreCase);
        bool pouls = args.Length > 0 && args[0].Equals("/pouls", StringComparison.OrdinalIgnoreCase);
        // /pouls implies unattended mode, so its first argument is also skipped and the launcher
        // waits for the exit code.
        if (pouls) auto = true;
        string script = Path.Combine(dossier,
            pouls ? "pouls.ps1" : auto ? "bilan.ps1" : "fenetre.ps1");

        // Arguments starting with a dash stay bare so PowerShell reads them as parameter names;
        // all others are quoted as values.
        string fin = string.Join(" ", args.Skip(auto ? 1 : 0)
            .Select(a => a.StartsWith("-") ? a : Guillemets(a)));

        string ps = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),
            @"WindowsPowerShell\v1.0\powershell.exe");
        // -STA is added only for the window; -Auto is passed only to bilan.ps1, never to
        // pouls.ps1.
        var psi = new ProcessStartInfo(ps,
            "-NoProfile -ExecutionPolicy Bypass " + (auto ? "" : "-STA ") + "-File " + Guillemets(script)
            + (auto && !pouls ? " -Auto " : " ") + fin);
        psi.UseShellExecute = false;
        psi.CreateNoWindow = true;
        var p = Process.Start(psi);
        // Only unattended runs are awaited, so only they return the script's exit code.
        if (auto) { p.WaitForExit(); return p.ExitCode; }
        return 0; // la fenêtre n'est pas attendue
    }
}
