using System;
using System.Linq;
using System.Windows.Forms;
using RConnect.Lohn;

namespace euBP
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 8)
            {
                string firma = args[0].ToString();
                string latPlugIn = args[1].ToString();
                uint personalnummer = uint.Parse(args[2].ToString());
                string[] monat = args[3].Split(';');
                int jahr = int.Parse(monat[0]);
                int monattz = int.Parse(monat[1]);
                DateTime beginn = DateTime.Parse(args[4].ToString());
                DateTime ende = DateTime.Parse(args[5].ToString());
                string abrechnungsArt = args[6].ToString();
                var kennzeichen = args[7].Split(';').ToList();

                Erstellung Berechnung;
                try
                {
                    Berechnung = new Erstellung(firma, latPlugIn, abrechnungsArt,personalnummer, jahr, monattz, beginn, ende, kennzeichen);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message + args[3].ToString());
                }
            }
        }
    }
}
