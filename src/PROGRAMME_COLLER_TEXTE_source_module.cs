/*
 * Manages Internet Explorer context-menu entries for the current user. Each entry is a registry
 * subkey under MenuExt whose default value points to a small HTML/JavaScript file that this class
 * writes. Paste shortcuts are kept as Raccourci records, one per line in a semicolon-separated
 * save file. SauvegardeListe reloads the previous list to delete its keys, recreates the
 * paste-script folder, registers and writes the new entries, and then overwrites the save file.
 * Search and copy entries are added and removed one at a time in a second script folder. Every
 * path is built from the storage folder passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace DAO_DATA_ACCES
{

    public class Donnee
    {
        /// <summary>
        /// The folder and file names below are relative to chemincourant; paste scripts are named
        /// Script plus the entry index plus ".htm".
        /// </summary>
        const string Nom_Dossier_FichierHTML = "DossierScripts";
        /// <summary>
        /// The second folder holds the search and copy scripts, which SauvegardeListe does not
        /// wipe.
        /// </summary>
        const string Nom_Dossier_FichierHTML2 = "DossierScripts2";
        const string Nom_Dossier_Sauvegarde = "DossierSauvegarde";
        /// <summary>
        /// Each line of the save file has the form index;name;text, as produced by
        /// Raccourci.ToString.
        /// </summary>
        const string Nom_Fichier_Sauvegarde = "FichierSauvegarde.txt";
        const string Nom_Fichier_html = "Script";

        /// <summary>
        /// This path is opened under HKEY_CURRENT_USER, and each subkey name is the label shown in
        /// the menu.
        /// </summary>
        const string Cle_Registre_MenuEXT = @"SOFTWARE\Microsoft\Internet Explorer\MenuExt";

        private string chemincourant;
        /// <summary>
        /// This is a scratch list that is cleared and refilled from a save file before its registry
        /// keys are deleted.
        /// </summary>
        private List<Raccourci> MalisteRaccourci;



        /// <summary>
        /// The order matters: the keys listed in the old save file are deleted before SaveToFile
        /// overwrites that file at the end. Otherwise keys for removed or renamed entries could no
        /// longer be found. For example, index "3" and name "Sig" give the subkey "3. Sig", which
        /// points to Script3.htm.
        /// </summary>
        public void SauvegardeListe(List<Raccourci> listeRaccourci)
        {
            LoadFileToList(ref MalisteRaccourci);
            for (int i = 0; i < MalisteRaccourci.Count; i++)
            {
                // Passing false means a key that is already gone is skipped instead of throwing.
                Registry.CurrentUser.DeleteSubKey(String.Concat(Cle_Registre_MenuEXT,@"\" ,MalisteRaccourci[i].Indice,". ", MalisteRaccourci[i].NomRaccourci), false);
            }

            // The scripts are appended to, so the folder is deleted recursively and recreated to
            // give each Script<n>.htm exactly one script.
            Directory.Delete(Chemin_stockage_fichierHTML,true);
            Directory.CreateDirectory(Chemin_stockage_fichierHTML);

            for (int i = 0; i < listeRaccourci.Count;i++ )
            {
                // The key's default value and the file written next share the same index-derived
                // file name.
                EnregistreRegistre_CollerMenuContext(listeRaccourci[i].Indice + ". " + listeRaccourci[i].NomRaccourci, Nom_Fichier_html + listeRaccourci[i].Indice+".htm");
                EnregistreFichier_CollerMenuContext(listeRaccourci[i].NomColler, Nom_Fichier_html + listeRaccourci[i].Indice + ".htm");
            }
            SaveToFile(listeRaccourci);
        }

        /// <summary>
        /// This removes the registry keys listed in the given save file; script files and the
        /// default save file are left untouched.
        /// </summary>
        public void EffaceToutelesclesregistre(string cheminfichiersauvegarde)
        {
            LoadFileToList(ref MalisteRaccourci, cheminfichiersauvegarde);
            for (int i = 0; i < MalisteRaccourci.Count; i++)
            {
                Registry.CurrentUser.DeleteSubKey(String.Concat(Cle_Registre_MenuEXT, @"\", MalisteRaccourci[i].Indice, ". ", MalisteRaccourci[i].NomRaccourci), false);
            }
        }

        public string DonneCheminFichierSauvegarde()
        {
            return Chemin_stockage_Sauvegarde + @"\" + Nom_Fichier_Sauvegarde;
        }

        /// <summary>
        /// The registry key is written first, then the script file it points to.
        /// </summary>
        public void Sauvegarde_RechercheTexteSelect(string NomDansMenuContext, string ChaineDeRecherche, string nomduscript)
        {
            EnregistreRegistre_RechercheTexteSelect(NomDansMenuContext, nomduscript);
            EnregistreFichier_RechercheTexteSelect(ChaineDeRecherche, nomduscript);
        }

        /// <summary>
        /// This returns true only if the subkey can be opened; its values are not checked.
        /// </summary>
        public bool RechercheTexteSelectExiste(string NomDansMenuContext)
        {
            bool b = true;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Cle_Registre_MenuEXT + @"\" + NomDansMenuContext))
            {
                if (key == null)
                {
                    b = false;
                } 

            }
            return b;
        }

        /// <summary>
        /// The logic is the same as RechercheTexteSelectExiste: a key with this label exists under
        /// MenuExt.
        /// </summary>
        public bool CopieTexteRaccourciExiste(string NomDansMenuContext)
        {
            bool b = true;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Cle_Registre_MenuEXT + @"\" + NomDansMenuContext))
            {
                if (key == null)
                {
                    b = false;
                }

            }
            return b;
        }

        /// <summary>
        /// The script file name is resolved in the second folder; the key is deleted even if the
        /// file was missing.
        /// </summary>
        public void Supprime_Sauvegarde_RechercheTexteSelect(string NomDansMenuContext, string nomduscript)
        {
           string nomfichierhtml= Chemin_stockage_fichierHTML2 + @"\" + nomduscript;
           if (File.Exists(nomfichierhtml))
            {
                File.Delete(nomfichierhtml);
                
            }
           Registry.CurrentUser.DeleteSubKey(Cle_Registre_MenuEXT + @"\" + NomDansMenuContext, false);
        }

        /// <summary>
        /// The copy script takes no user text, so only the script name is passed on.
        /// </summary>
        public void Sauvegarde_CopieTexteRaccourci(string NomDansMenuContext, string nomduscript)
        {
            EnregistreRegistre_CopieTexteRaccourci(NomDansMenuContext, nomduscript);
            EnregistreFichier_CopieTexteRaccourci(nomduscript);
        }

        public void Supprime_Sauvegarde_CopieTexteRaccourci(string NomDansMenuContext, string nomduscript)
        {
            string nomfichierhtml = Chemin_stockage_fichierHTML2 + @"\" + nomduscript;
            if (File.Exists(nomfichierhtml))
            {
                File.Delete(nomfichierhtml);
             
            }
            Registry.CurrentUser.DeleteSubKey(Cle_Registre_MenuEXT + @"\" + NomDansMenuContext, false);
        }

        /// <summary>
        /// The folders and an empty save file are created up front so that LoadFileToList can
        /// always open its file.
        /// </summary>
        public Donnee(string CheminDeStockageFichier)
        {
            chemincourant = CheminDeStockageFichier;

            if (!Directory.Exists(Chemin_stockage_Sauvegarde))
            {
                Directory.CreateDirectory(Chemin_stockage_Sauvegarde);
            }

            if (!File.Exists(Chemin_stockage_Sauvegarde + @"\" + Nom_Fichier_Sauvegarde))
            {
                // File.Create returns an open stream, which is closed at once so the file is not
                // left locked for later readers and writers.
                File.Create(Chemin_stockage_Sauvegarde + @"\" + Nom_Fichier_Sauvegarde).Close();
            }

            if (!Directory.Exists(Chemin_stockage_fichierHTML))
            {
                Directory.CreateDirectory(Chemin_stockage_fichierHTML);
            }

            if (!Directory.Exists(Chemin_stockage_fichierHTML2))
            {
                Directory.CreateDirectory(Chemin_stockage_fichierHTML2);
            }

            MalisteRaccourci = new List<Raccourci>();

        }

        /// <summary>
        /// The list is cleared and filled in place, so the caller's list object itself receives the
        /// entries; an empty file gives an empty list.
        /// </summary>
        public void LoadFileToList(ref List<Raccourci> listeRaccourci)
        {
            StreamReader streamReader = null;
            string line;
            string[] texte = null;
            char[] key = { ';' };

            listeRaccourci.Clear();
            using (streamReader = new StreamReader(Chemin_stockage_Sauvegarde + @"\" + Nom_Fichier_Sauvegarde))
            {
                line = streamReader.ReadLine();
                while (line != null)
                {
                    texte = line.Split(key, 3);
                    // Each line must contain at least two ';' separators or the index access
                    // throws. The split stops at the third field, so a ';' inside the pasted
                    // text stays in it.
                    listeRaccourci.Add(new Raccourci(texte[0], texte[1], texte[2]));
                    line = streamReader.ReadLine();


                }
            }

        }

        /// <summary>
        /// This overload reads from an explicit path and is used by EffaceToutelesclesregistre.
        /// </summary>
        public void LoadFileToList(ref List<Raccourci> listeRaccourci, string cheminfichiersauvegarde)
        {
            StreamReader streamReader = null;
            string line;
            string[] texte = null;
            char[] key = { ';' };

            listeRaccourci.Clear();
            using (streamReader = new StreamReader(cheminfichiersauvegarde))
            {
                line = streamReader.ReadLine();
                while (line != null)
                {
                    texte = line.Split(key, 3);
                    // Same format rule as the single-argument overload: index;name;text, with no
                    // ';' allowed inside the name.
                    listeRaccourci.Add(new Raccourci(texte[0], texte[1], texte[2]));
                    line = streamReader.ReadLine();


                }
            }

        }

       /// <summary>
       /// Each record is written through Raccourci.ToString, and the file is overwritten rather
       /// than appended to.
       /// </summary>
       private void SaveToFile(List<Raccourci> listeRaccourci)
        {

            StreamWriter streamWriter = null;
            int i;
           using (streamWriter = new StreamWriter(Chemin_stockage_Sauvegarde + @"\" + Nom_Fichier_Sauvegarde))
            {
                for (i = 0; i < listeRaccourci.Count; i++)
                {
                    streamWriter.WriteLine(listeRaccourci[i]);
                }
            }
        }

        /// <summary>
        /// This public overload writes the same format to a path chosen by the caller.
        /// </summary>
        public void SaveToFile(List<Raccourci> listeRaccourci,string cheminfichiersauvegarde)
        {

            StreamWriter streamWriter = null;
            int i;
            using (streamWriter = new StreamWriter(cheminfichiersauvegarde))
            {
                for (i = 0; i < listeRaccourci.Count; i++)
                {
                    streamWriter.WriteLine(listeRaccourci[i]);
                }
            }
        }

        /// <summary>
        /// These paths are recomputed on every access from chemincourant.
        /// </summary>
        private string Chemin_stockage_fichierHTML  {
         get {return chemincourant + @"\" + Nom_Dossier_FichierHTML;}
        }

        private string Chemin_stockage_fichierHTML2
        {
            get { return chemincourant + @"\" + Nom_Dossier_FichierHTML2; }
        }

        private string Chemin_stockage_Sauvegarde
        {
            get { return chemincourant + @"\" + Nom_Dossier_Sauvegarde; }
        }

        /// <summary>
        /// CreateSubKey creates the key or opens it if it exists, so saving again overwrites both
        /// values. The int is stored as a DWORD bitmask of the MenuExt contexts in which the item
        /// appears.
        /// </summary>
        private void EnregistreRegistreContext(string nomcle, string cheminfichierHTML,int context)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(String.Concat(Cle_Registre_MenuEXT, @"\" + nomcle));
            key.SetValue("", cheminfichierHTML); //(Default)
            key.SetValue("Contexts", context);
            key.Close();
        }



        /// <summary>
        /// Context 4 is the MenuExt flag for controls, so the paste entry shows in edit fields.
        /// </summary>
        private void EnregistreRegistre_CollerMenuContext(string nomcle, string nomfichierHTML)
        {
          EnregistreRegistreContext(nomcle, Chemin_stockage_fichierHTML + @"\" + nomfichierHTML, 4);

        }

        /// <summary>
        /// Context 16 shows the entry when text is selected.
        /// </summary>
        private void EnregistreRegistre_RechercheTexteSelect(string nomcle, string nomfichierHTML)
        {
            EnregistreRegistreContext(nomcle, Chemin_stockage_fichierHTML2+ @"\" +nomfichierHTML, 16);

        }

        /// <summary>
        /// Context 32 shows the entry on links (anchors).
        /// </summary>
        private void EnregistreRegistre_CopieTexteRaccourci(string nomcle, string nomfichierHTML)
        {
            EnregistreRegistreContext(nomcle, Chemin_stockage_fichierHTML2 + @"\" + nomfichierHTML, 32);

        }



        /// <summary>
        /// The file is opened in append mode; SauvegardeListe recreates the folder beforehand so
        /// the file starts empty. The script replaces the current selection with the given text.
        /// </summary>
        private void EnregistreFichier_CollerMenuContext(string Mot_a_coller, string nomScript)
        {
             using (StreamWriter outputFile = new StreamWriter(Chemin_stockage_fichierHTML + @"\" + nomScript, true))
            {
                // The text is placed inside a double-quoted JavaScript string, so its '\', '"' and
                // line breaks are escaped.
                outputFile.WriteLine("<SCRIPT LANGUAGE=\"JavaScript\">  var oWindow = window.external.menuArguments; var parentwin = external.menuArguments; var doc = parentwin.document; var sel = doc.selection; var rng = sel.createRange(); var str = new String(rng.text);rng.text =\"" + Mot_a_coller.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\";</script>");
            
             }

        }

        /// <summary>
        /// The script reads the selected text from the page that opened the menu and opens a new
        /// window on the search URL.
        /// </summary>
        private void EnregistreFichier_RechercheTexteSelect(string chaineMoteurDeRecherche,  string nomScript)
        {
            // Overwrites, so saving again under an existing script name replaces its script.
            using (StreamWriter outputFile = new StreamWriter(Chemin_stockage_fichierHTML2 + @"\" + nomScript, false))
            { 
                // The search string is written as a quoted literal and the URL-encoded selected text
                // is appended to it, so it must end where the query goes; for example "…?q=" followed
                // by the selection "a&b" opens "…?q=a%26b".
                outputFile.WriteLine("<SCRIPT LANGUAGE=\"JavaScript\">var a=window.external.menuArguments.document.selection.createRange().text ;window.open(" + "\"" + chaineMoteurDeRecherche + "\"" + " + "+"encodeURIComponent(a));  </script>");
            }


        }

        /// <summary>
        /// The file is opened in append mode, so saving under a name whose file still exists adds a
        /// second script to it. The script puts the innerText of the element the menu was opened on
        /// onto the clipboard.
        /// </summary>
        private void EnregistreFichier_CopieTexteRaccourci(string nomScript)
        {
            using (StreamWriter outputFile = new StreamWriter(Chemin_stockage_fichierHTML2 + @"\" + nomScript, true))
            {
                outputFile.WriteLine("<SCRIPT LANGUAGE=\"JavaScript\"> var oWindow = window.external.menuArguments; var parentwin = external.menuArguments; var doc = parentwin.document; sel = doc.selection; var rng = sel.createRange();var str = new String(rng.text);var a=parentwin.event.srcElement.innerText ;clipboardData.setData(\"Text\",a);</script>");
            }


        }

    }
    /// <summary>
    /// Raccourci holds one paste shortcut: its index, its menu name and the text to paste. Its
    /// values are fixed at construction.
    /// </summary>
    public class Raccourci
    {
        string Ind;
        string NomDuRaccourci;
        string NomAcoller;

        public Raccourci(string ind, string nomraccourci, string  nomacoller)
        {
            Ind = ind;
            NomDuRaccourci = nomraccourci;
            NomAcoller = nomacoller;
        }

        public string Indice
        {
            get { return Ind; }
        }

        /// <summary>
        /// Int32.Parse throws if the stored index is not a decimal integer.
        /// </summary>
        public int IndiceNumber
        {
            get { return Int32.Parse(Ind); }
        }

        public string NomRaccourci
        {

            get { return NomDuRaccourci; }
        }

        public string NomColler
        {
            get { return NomAcoller; }
        }


        /// <summary>
        /// For example, ("3", "Sig", "Hi; all") gives "3;Sig;Hi; all". This is the line format
        /// LoadFileToList splits back into at most three fields.
        /// </summary>
        public override string ToString()
        {
            return Ind + ";" + NomDuRaccourci + ";" + NomAcoller;
        }
         
        
    }

   
}
