/*
 * xUnit tests for Donnee that check, through the per-user registry, the generated script files and
 * the backup file, what each save, load and delete method leaves behind. xUnit builds a new class
 * instance per test, so each test gets its own temporary folder and key prefix. Dispose then
 * deletes only the registry keys carrying that prefix, along with the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Xunit;
using DAO_DATA_ACCES;

namespace DAO_DATA_ACCES.Tests
{
    public class DonneeTests : IDisposable
    {
        /// <summary>
        /// Registry path under HKEY_CURRENT_USER where the tests read entries and the only place
        /// Dispose cleans up.
        /// </summary>
        const string MenuExt = @"SOFTWARE\Microsoft\Internet Explorer\MenuExt\";

        private readonly string dossier = Path.Combine(Path.GetTempPath(), "dao" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The prefix goes into every shortcut name a test creates, so cleanup cannot touch keys
        /// that belong to other entries.
        /// </summary>
        private readonly string prefixe = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public void Dispose()
        {
            using (RegistryKey menu = Registry.CurrentUser.OpenSubKey(MenuExt, true))
            {
                if (menu != null)
                {
                    // Contains rather than StartsWith is needed because list keys are named
                    // "number. name", for example "2. " + prefixe + "b".
                    foreach (string nom in menu.GetSubKeyNames())
                    {
                        if (nom.Contains(prefixe))
                        {
                            menu.DeleteSubKeyTree(nom);
                        }
                    }
                }
            }
            // Every test builds a Donnee on this folder, which creates it, so the recursive delete
            // has a folder to remove.
            Directory.Delete(dossier, true);
        }

        /// <summary>
        /// Returns null when the key is missing, which lets tests assert that a key was removed;
        /// the key is opened read-only.
        /// </summary>
        private static object Valeur(string cle, string nom)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(MenuExt + cle))
            {
                return key == null ? null : key.GetValue(nom);
            }
        }

        /// <summary>
        /// Numbers the shortcuts from 1 in argument order, so Liste("a", "b") gives ("1", prefixe +
        /// "a", "texte; a") and ("2", prefixe + "b", "texte; b").
        /// </summary>
        private List<Raccourci> Liste(params string[] noms)
        {
            List<Raccourci> liste = new List<Raccourci>();
            for (int i = 0; i < noms.Length; i++)
            {
                // The ';' in each text must come back whole from the backup file.
                liste.Add(new Raccourci((i + 1).ToString(), prefixe + noms[i], "texte; " + noms[i]));
            }
            return liste;
        }

        [Fact]
        public void PremiereUtilisationCreeLesDossiersEtUnFichierVide()
        {
            Donnee donnee = new Donnee(dossier);

            Assert.Equal(dossier + @"\DossierSauvegarde\FichierSauvegarde.txt", donnee.DonneCheminFichierSauvegarde());
            Assert.Equal("", File.ReadAllText(donnee.DonneCheminFichierSauvegarde()));
            Assert.True(Directory.Exists(dossier + @"\DossierScripts"));
            Assert.True(Directory.Exists(dossier + @"\DossierScripts2"));
        }

        [Fact]
        public void SauvegardeListeEcritCleScriptEtFichier()
        {
            Donnee donnee = new Donnee(dossier);

            donnee.SauvegardeListe(Liste("a", "b"));

            string script = dossier + @"\DossierScripts\Script2.htm";
            // The key is named "IndiceNumber. NomRaccourci", and its default value is the path of
            // that shortcut's script.
            Assert.Equal(script, Valeur("2. " + prefixe + "b", ""));
            Assert.Equal(4, Valeur("2. " + prefixe + "b", "Contexts"));
            Assert.Contains("rng.text =\"texte; b\";", File.ReadAllText(script));
            // The backup file has one line per shortcut, with fields joined by ';', and the text
            // keeps its own ';' after the second separator.
            Assert.Equal(new[] { "1;" + prefixe + "a;texte; a", "2;" + prefixe + "b;texte; b" },
                File.ReadAllLines(donnee.DonneCheminFichierSauvegarde()));

            donnee.SauvegardeListe(new List<Raccourci> { new Raccourci("3", prefixe + "c", "dit \"oui\" C:\\x\r\nfin") });
            // Quote, backslash and CR LF in the text come out as JavaScript escapes inside the
            // string literal: dit "oui" C:\x CRLF fin becomes dit \"oui\" C:\\x\r\nfin.
            Assert.Contains("rng.text =\"dit \\\"oui\\\" C:\\\\x\\r\\nfin\";", File.ReadAllText(dossier + @"\DossierScripts\Script3.htm"));
        }

        [Fact]
        public void LoadFileToListVideLaListeEtLitLaSauvegarde()
        {
            new Donnee(dossier).SauvegardeListe(Liste("a"));
            // The list is pre-filled with three items so the test can show that loading clears it
            // instead of appending.
            List<Raccourci> lue = Liste("x", "y", "z");

            // A Donnee made again on the same folder keeps what was saved.
            new Donnee(dossier).LoadFileToList(ref lue);

            Assert.Single(lue);
            // Raccourci.ToString gives the same line that is stored in the backup file.
            Assert.Equal("1;" + prefixe + "a;texte; a", lue[0].ToString());
        }

        [Fact]
        public void SaveToFileEtLoadFileToListAvecCheminExportent()
        {
            Donnee donnee = new Donnee(dossier);
            string export = dossier + @"\export.txt";

            donnee.SaveToFile(Liste("a", "b"), export);
            List<Raccourci> lue = new List<Raccourci>();
            // With a path, loading reads that file instead of the backup file.
            donnee.LoadFileToList(ref lue, export);

            Assert.Equal(new[] { "1;" + prefixe + "a;texte; a", "2;" + prefixe + "b;texte; b" },
                lue.ConvertAll(r => r.ToString()).ToArray());
        }

        [Fact]
        public void EffaceToutelesclesregistreSupprimeLesClesDuFichier()
        {
            Donnee donnee = new Donnee(dossier);
            donnee.SauvegardeListe(Liste("a", "b"));

            // The keys to remove are named by the lines of the given file, and they are then
            // looked up by their "number. name" key names.
            donnee.EffaceToutelesclesregistre(donnee.DonneCheminFichierSauvegarde());

            Assert.False(donnee.RechercheTexteSelectExiste("1. " + prefixe + "a"));
            Assert.False(donnee.RechercheTexteSelectExiste("2. " + prefixe + "b"));
        }

        [Fact]
        public void SecondeSauvegardeRemplaceLaPremiere()
        {
            Donnee donnee = new Donnee(dossier);
            donnee.SauvegardeListe(Liste("a", "b"));

            // A second save with a shorter list must remove the keys and scripts left over from
            // the first list.
            donnee.SauvegardeListe(Liste("c"));

            Assert.Null(Valeur("1. " + prefixe + "a", ""));
            Assert.Null(Valeur("2. " + prefixe + "b", ""));
            Assert.NotNull(Valeur("1. " + prefixe + "c", ""));
            Assert.False(File.Exists(dossier + @"\DossierScripts\Script2.htm"));
            string script = File.ReadAllText(dossier + @"\DossierScripts\Script1.htm");
            // Equal first and last positions mean there is a single <SCRIPT tag, so the script was
            // rewritten rather than appended to.
            Assert.Equal(script.IndexOf("<SCRIPT"), script.LastIndexOf("<SCRIPT"));
            Assert.Contains("texte; c", script);
        }

        [Fact]
        public void RechercheTexteSelectEcritPuisSupprime()
        {
            Donnee donnee = new Donnee(dossier);
            string nom = prefixe + "recherche";

            donnee.Sauvegarde_RechercheTexteSelect(nom, "http://ancien.test/?q=", "r.htm");
            // A second save under the same name must replace the first, which the check for
            // "ancien" below confirms.
            donnee.Sauvegarde_RechercheTexteSelect(nom, "http://exemple.test/?q=", "r.htm");

            string script = dossier + @"\DossierScripts2\r.htm";
            Assert.Equal(script, Valeur(nom, ""));
            Assert.Equal(16, Valeur(nom, "Contexts"));
            Assert.DoesNotContain("ancien", File.ReadAllText(script));
            // The selected text is URL-encoded and appended to the saved prefix.
            Assert.Contains("window.open(\"http://exemple.test/?q=\" + encodeURIComponent(a));", File.ReadAllText(script));
            Assert.True(donnee.RechercheTexteSelectExiste(nom));

            donnee.Supprime_Sauvegarde_RechercheTexteSelect(nom, "r.htm");

            Assert.False(donnee.RechercheTexteSelectExiste(nom));
            Assert.False(File.Exists(script));
        }

        [Fact]
        public void CopieTexteRaccourciEcritPuisSupprime()
        {
            Donnee donnee = new Donnee(dossier);
            string nom = prefixe + "copie";

            donnee.Sauvegarde_CopieTexteRaccourci(nom, "c.htm");

            string script = dossier + @"\DossierScripts2\c.htm";
            Assert.Equal(script, Valeur(nom, ""));
            Assert.Equal(32, Valeur(nom, "Contexts"));
            Assert.Contains("clipboardData.setData(\"Text\",a);", File.ReadAllText(script));
            Assert.True(donnee.CopieTexteRaccourciExiste(nom));

            donnee.Supprime_Sauvegarde_CopieTexteRaccourci(nom, "c.htm");

            Assert.False(donnee.CopieTexteRaccourciExiste(nom));
            Assert.False(File.Exists(script));
        }

        [Fact]
        public void ElementsAbsentsNExistentPasEtSeSuppriment()
        {
            Donnee donnee = new Donnee(dossier);

            // Deleting entries that were never created must not throw; the test fails on any
            // exception.
            donnee.Supprime_Sauvegarde_RechercheTexteSelect(prefixe + "absent", "absent.htm");
            donnee.Supprime_Sauvegarde_CopieTexteRaccourci(prefixe + "absent", "absent.htm");

            Assert.False(donnee.RechercheTexteSelectExiste(prefixe + "absent"));
            Assert.False(donnee.CopieTexteRaccourciExiste(prefixe + "absent"));
        }
    }
}
