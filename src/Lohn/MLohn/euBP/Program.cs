/*
 * Parses exactly eight command-line arguments and passes them to the Erstellung constructor; any
 * other count exits without doing anything.
 */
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
                string logic = args[0];
                string nameDb = args[1];
                uint firmNr = uint.Parse(args[2]);
                // Expects "min;max", e.g. "100;250"; with no semicolon, indexing the second part
                // throws here, outside the try.
                string[] personalBereich = args[3].Split(';');
                int anMin = int.Parse(personalBereich[0]);
                int anMax = int.Parse(personalBereich[1]);
                DateTime beginn = DateTime.Parse(args[4]);
                DateTime ende = DateTime.Parse(args[5]);
                string euBPBasePath = args[6];
                var betriebsnummern = args[7].Split(';').ToList();

                try
                {
                    new Erstellung(logic, nameDb, euBPBasePath, firmNr, anMin, anMax, beginn, ende, betriebsnummern);
                }
                catch (Exception ex)
                {
                    // Only construction errors reach this box, with the raw fourth argument
                    // appended directly after the message.
                    MessageBox.Show(ex.Message + args[3]);
                }
            }
        }
    }
}
