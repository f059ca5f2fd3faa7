// Stand-in for the Addison payroll libraries (Addison.Configuration, Addison.Business.Lohn.Basis):
// only the members that euBP calls. See ../shared/stand-in.md and the README.
using System.IO;

namespace Addison.Configuration
{
    public static class IniAccess
    {
        /// <summary>Der Wert von schluessel in [abschnitt] der INI-Datei datei, sonst standard.</summary>
        public static string GetLokaleEinstellung(string abschnitt, string schluessel, string standard, string datei, bool global)
        {
            if (!File.Exists(datei))
                return standard;
            string sAbschnitt = string.Empty;
            foreach (string zeile in File.ReadAllLines(datei))
            {
                string s = zeile.Trim();
                int gleich = s.IndexOf('=');
                if (s.StartsWith("[") && s.EndsWith("]"))
                    sAbschnitt = s.Substring(1, s.Length - 2).Trim();
                else if (gleich > 0 && sAbschnitt == abschnitt && s.Substring(0, gleich).Trim() == schluessel)
                    return s.Substring(gleich + 1).Trim();
            }
            return standard;
        }
    }
}

namespace Addison.Business.Lohn.Basis
{
    public static class StringErweiterungen
    {
        /// <summary>Die ersten n Zeichen, der ganze String, wenn er kürzer ist.</summary>
        public static string Left(this string s, int n)
        {
            return s.Length > n ? s.Substring(0, n) : s;
        }
    }

    /// <summary>Eine Lohnart der eUBP mit ihren Kennzeichen und Beträgen.</summary>
    public class EUBPLohnart
    {
        public string Nummer = "", Name = "", Herkunft = "", Verwendung = "", KennzeichenBrutto = "", KennzeichenSV = "",
            KennzeichenUV = "", KennzeichenSteuer = "", KennzeichenSteuerPflicht = "", KennzeichenPauschalsteuer = "";
        public double dBezahlteMenge, dFaktor, dZuschlag, dGesamtbetrag, dSteuerbetrag, dSVBetrag;
    }
}
