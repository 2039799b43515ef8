/*
 * Builds a Donnee on the folder given as the first argument, saves two numbered shortcuts,
 * registers one search entry and one copy entry, and then reads the saved list back. It prints
 * each shortcut, whether both entries exist, and the path of the backup file.
 */
using System;
using System.Collections.Generic;
using DAO_DATA_ACCES;

namespace EXEMPLE
{
    class Programme
    {
        static void Main(string[] args)
        {
            // args[0] is read without a check, so running with no argument throws
            // IndexOutOfRangeException before anything is written.
            Donnee donnee = new Donnee(args[0]);

            List<Raccourci> listeRaccourci = new List<Raccourci>();
            listeRaccourci.Add(new Raccourci("1", "Bonjour", "Bonjour, merci de votre message."));
            listeRaccourci.Add(new Raccourci("2", "Adresse", "12 rue des Lilas, Paris"));
            donnee.SauvegardeListe(listeRaccourci);

            donnee.Sauvegarde_RechercheTexteSelect("Rechercher", "https://www.example.com/search?q=", "Recherche.htm");
            donnee.Sauvegarde_CopieTexteRaccourci("Copier le texte du lien", "CopieLien.htm");

            List<Raccourci> listeLue = new List<Raccourci>();
            // The list is passed by ref and filled from the backup file written by SauvegardeListe
            // above.
            donnee.LoadFileToList(ref listeLue);
            for (int i = 0; i < listeLue.Count; i++)
            {
                Console.WriteLine(listeLue[i].IndiceNumber + ". " + listeLue[i].NomRaccourci + " -> " + listeLue[i].NomColler);
            }

            Console.WriteLine("Rechercher : " + donnee.RechercheTexteSelectExiste("Rechercher"));
            Console.WriteLine("Copier le texte du lien : " + donnee.CopieTexteRaccourciExiste("Copier le texte du lien"));
            Console.WriteLine("Fichier de sauvegarde : " + donnee.DonneCheminFichierSauvegarde());
        }
    }
}
