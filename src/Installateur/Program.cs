using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

internal static class Installateur
{
    private static readonly Color Fond = ColorTranslator.FromHtml("#0a1128");
    private static readonly Color Carte = ColorTranslator.FromHtml("#111c3a");
    private static readonly Color Texte = ColorTranslator.FromHtml("#eef3f9");
    private static readonly Color Doux = ColorTranslator.FromHtml("#c6d2e2");
    private static readonly Color Vert = ColorTranslator.FromHtml("#4ade80");
    private static readonly Color Bleu = ColorTranslator.FromHtml("#b4c0ff");
    private static readonly Color Encre = ColorTranslator.FromHtml("#04121f");
    private static readonly Color Orange = ColorTranslator.FromHtml("#fdba74");
    private const string Abonnement = "https://www.suivi-ordinateur.example/mon-ordinateur/";

    // Extrait le programme embarqué et renvoie le dossier temporaire.
    private static string Extraire()
    {
        var bas = Path.Combine(Path.GetTempPath(),
            "FenbeTix-installation-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(bas);
        var assembly = Assembly.GetExecutingAssembly();
        foreach (var nom in assembly.GetManifestResourceNames())
        using (var source = assembly.GetManifestResourceStream(nom))
        using (var cible = File.Create(Path.Combine(bas, nom)))
            source.CopyTo(cible);
        return bas;
    }

    private static Process Lancer(string dossier, string arguments)
    {
        var powershell = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System),
            @"WindowsPowerShell\v1.0\powershell.exe");
        var informations = new ProcessStartInfo(
            powershell,
            "-NoProfile -ExecutionPolicy Bypass -File \"" + Path.Combine(dossier, "installer.ps1") + "\" " + arguments)
        {
            UseShellExecute = false, CreateNoWindow = true,
            RedirectStandardOutput = true, RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8
        };
        return Process.Start(informations);
    }

    [STAThread]
    private static int Main(string[] args)
    {
        Application.EnableVisualStyles();
        if (args.Length > 0)
        {
            // Mode silencieux : installation sans fenêtre.
            var dossier = Extraire();
            // Barres obliques inverses finales doublées : sinon, elles échapperaient le guillemet fermant.
            var processus = Lancer(dossier, string.Join(" ", args.Select(a =>
                a.StartsWith("-") ? a : "\"" + Regex.Replace(a.Replace("\"", ""), @"\\+\z", "$0$0") + "\"")));
            var sortie = processus.StandardOutput.ReadToEnd() + processus.StandardError.ReadToEnd();
            processus.WaitForExit();
            try { Directory.Delete(dossier, true); } catch { }
            MessageBox.Show(sortie.Trim().Length > 0 ? sortie.Trim() : "Terminé.", "Bilan de mon ordinateur");
            return processus.ExitCode;
        }
        Application.Run(new Fenetre());
        return 0;
    }

    private sealed class Fenetre : Form
    {
        private readonly TextBox code = new TextBox();
        private readonly TextBox journal = new TextBox();
        private readonly CheckBox accord = new CheckBox();
        private readonly CheckBox aide = new CheckBox();
        private readonly Button installer = new Button();
        private readonly Button abonner = new Button();
        private readonly Button ouvrir = new Button();
        private readonly Label texteAccord = new Label();

        public Fenetre()
        {
            Text = "Installer le Bilan de mon ordinateur";
            BackColor = Fond;
            ForeColor = Texte;
            Font = new Font("Segoe UI", 12F);
            // La place réellement disponible (barre des tâches déduite).
            var surface = Screen.PrimaryScreen.WorkingArea;
            FormBorderStyle = FormBorderStyle.Sizable;
            MaximizeBox = true;
            AutoScaleMode = AutoScaleMode.Dpi;
            Size = new Size(Math.Min(760, surface.Width - 20), Math.Min(820, surface.Height - 20));
            MinimumSize = new Size(Math.Min(560, surface.Width), Math.Min(420, surface.Height));
            StartPosition = FormStartPosition.Manual;
            Location = new Point(surface.Left + (surface.Width - Width) / 2, surface.Top + Math.Max(0, (surface.Height - Height) / 2));
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            var panneau = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown,
                WrapContents = false, Padding = new Padding(36, 26, 36, 20), AutoScroll = true
            };
            Controls.Add(panneau);

            panneau.Controls.Add(Etiquette("Bilan de mon ordinateur", 24F, Texte, FontStyle.Bold));
            panneau.Controls.Add(Etiquette("Le bilan de santé de l'ordinateur, l'aide à distance de Talmera, et l'entretien avec le suivi.", 12F, Doux, FontStyle.Regular));
            panneau.Controls.Add(Etiquette("Code de liaison", 14F, Texte, FontStyle.Bold));
            panneau.Controls.Add(Etiquette("Donné par Talmera ou par la page « Mon ordinateur » du site. Laissez vide pour la version gratuite.", 11F, Doux, FontStyle.Regular));
            code.Font = new Font("Consolas", 20F, FontStyle.Bold);
            code.Width = 260;
            code.CharacterCasing = CharacterCasing.Upper;
            code.MaxLength = 9;
            code.Margin = new Padding(0, 8, 0, 0);
            code.AccessibleName = "Code de liaison";
            panneau.Controls.Add(code);

            texteAccord.Text = "Avec le suivi, cet ordinateur envoie à Talmera Alsatro : chaque semaine son bilan (Windows, antivirus, disque, mémoire, démarrage, plantages, logiciels, notifications, réparations faites), et toutes les 5 minutes son état en direct (processeur, mémoire, disque, antivirus). Aucun fichier personnel, aucun mot de passe, aucun historique. On peut arrêter à tout moment.";
            texteAccord.ForeColor = Doux;
            texteAccord.Font = new Font("Segoe UI", 11F);
            texteAccord.AutoSize = true;
            texteAccord.MaximumSize = new Size(640, 0);
            texteAccord.Margin = new Padding(0, 10, 0, 0);
            panneau.Controls.Add(texteAccord);
            accord.Text = "La personne a lu ce texte et est d'accord";
            accord.AutoSize = true;
            accord.ForeColor = Texte;
            accord.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            accord.Margin = new Padding(0, 6, 0, 0);
            panneau.Controls.Add(accord);
            aide.Text = "Installer l'aide à distance de Talmera (recommandé)";
            aide.Checked = true;
            aide.AutoSize = true;
            aide.ForeColor = Texte;
            aide.Font = new Font("Segoe UI", 12F, FontStyle.Bold);
            aide.Margin = new Padding(0, 16, 0, 0);
            panneau.Controls.Add(aide);
            panneau.Controls.Add(Etiquette("Talmera ne peut voir l'écran que si la personne clique « Accepter ». Windows demande son accord une fois.", 11F, Doux, FontStyle.Regular));

            var actions = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, Margin = new Padding(0, 14, 0, 0) };
            var vert = Bouton("Installer", Vert, Encre);
            var bleu = Bouton("M'abonner au suivi (5 € par mois)", Bleu, Encre);
            installer.Text = vert.Text; Copier(vert, installer);
            abonner.Text = bleu.Text; Copier(bleu, abonner);
            actions.Controls.Add(installer);
            actions.Controls.Add(abonner);
            panneau.Controls.Add(actions);

            journal.Multiline = true;
            journal.ReadOnly = true;
            journal.Width = 640;
            journal.Height = 130;
            journal.BackColor = Carte;
            journal.ForeColor = Texte;
            journal.BorderStyle = BorderStyle.FixedSingle;
            journal.Font = new Font("Segoe UI", 11F);
            journal.ScrollBars = ScrollBars.Vertical;
            journal.Margin = new Padding(0, 16, 0, 0);
            journal.AccessibleName = "Déroulement de l'installation";
            panneau.Controls.Add(journal);

            var modele = Bouton("Ouvrir le Bilan", Vert, Encre); Copier(modele, ouvrir);
            ouvrir.Text = "Ouvrir le Bilan";
            ouvrir.Visible = false;
            panneau.Controls.Add(ouvrir);

            code.TextChanged += delegate { MettreAJour(); };
            accord.CheckedChanged += delegate { MettreAJour(); };
            abonner.Click += delegate { try { Process.Start(Abonnement); } catch { } };
            installer.Click += delegate { Installer(); };
            ouvrir.Click += delegate
            {
                var exe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    @"FenbeTix\Entretien\programme\Bilan de mon ordinateur.exe");
                try { Process.Start(exe); } catch { }
                Close();
            };
            MettreAJour();
        }

        private static Button Bouton(string t, Color fond, Color encre)
        {
            var b = new Button { Text = t, BackColor = fond, ForeColor = encre, FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 13F, FontStyle.Bold), AutoSize = true,
                Padding = new Padding(14, 6, 14, 6), Cursor = Cursors.Hand, Margin = new Padding(0, 10, 12, 0) };
            b.FlatAppearance.BorderColor = Color.FromArgb(2, 5, 13);
            b.FlatAppearance.BorderSize = 3;
            return b;
        }

        // Recopie le style d'un bouton sur un autre.
        private static void Copier(Button de, Button vers)
        {
            vers.BackColor = de.BackColor;
            vers.ForeColor = de.ForeColor;
            vers.FlatStyle = de.FlatStyle;
            vers.Font = de.Font;
            vers.AutoSize = true;
            vers.Padding = de.Padding;
            vers.Cursor = de.Cursor;
            vers.Margin = de.Margin;
            vers.FlatAppearance.BorderColor = de.FlatAppearance.BorderColor;
            vers.FlatAppearance.BorderSize = de.FlatAppearance.BorderSize;
        }

        private static Label Etiquette(string t, float taille, Color c, FontStyle style = FontStyle.Regular)
        {
            return new Label { Text = t, ForeColor = c, Font = new Font("Segoe UI", taille, style),
                AutoSize = true, MaximumSize = new Size(640, 0), Margin = new Padding(0, 8, 0, 0) };
        }

        private string Code()
        {
            return new string(code.Text.Trim().ToUpperInvariant().Where(c => char.IsLetterOrDigit(c) || c == '-').ToArray());
        }

        private void MettreAJour()
        {
            var avecCode = Code().Length > 0;
            texteAccord.Visible = accord.Visible = avecCode;
            installer.Enabled = !avecCode || accord.Checked;
            installer.Text = avecCode ? "Installer et relier" : "Installer (version gratuite)";
        }

        private void Ecrire(string ligne)
        {
            if (ligne == null) return;
            BeginInvoke(new Action(() => journal.AppendText(ligne + Environment.NewLine)));
        }

        private void Installer()
        {
            installer.Enabled = abonner.Enabled = code.Enabled = accord.Enabled = aide.Enabled = false;
            journal.Text = "Installation en cours..." + Environment.NewLine;
            if (aide.Checked)
                Ecrire("Windows va demander son accord pour l'aide à distance : répondez Oui.");
            var c = Code();
            var arguments = (c.Length > 0 ? "-Code " + c + " -Accord" : "") + (aide.Checked ? " -AideDistance" : "");
            new Thread(() =>
            {
                string dossier = null;
                var fin = 1;
                try
                {
                    dossier = Extraire();
                    var processus = Lancer(dossier, arguments);
                    processus.OutputDataReceived += delegate(object s, DataReceivedEventArgs e) { Ecrire(e.Data); };
                    processus.ErrorDataReceived += delegate(object s, DataReceivedEventArgs e)
                    { if (!string.IsNullOrWhiteSpace(e.Data)) Ecrire("Erreur : " + e.Data); };
                    processus.BeginOutputReadLine();
                    processus.BeginErrorReadLine();
                    processus.WaitForExit();
                    fin = processus.ExitCode;
                }
                catch (Exception e) { Ecrire("Erreur : " + e.Message); }
                finally { if (dossier != null) { try { Directory.Delete(dossier, true); } catch { } } }
                BeginInvoke(new Action(() =>
                {
                    Ecrire(fin == 0 ? "C'est installé. Le Bilan est sur le bureau."
                                    : "L'installation ne s'est pas terminée correctement. Appelez Talmera.");
                    ouvrir.Visible = fin == 0;
                    installer.Enabled = abonner.Enabled = true;
                    installer.Text = "Réinstaller";
                    code.Enabled = accord.Enabled = aide.Enabled = true;
                }));
            }) { IsBackground = true }.Start();
        }
    }
}
