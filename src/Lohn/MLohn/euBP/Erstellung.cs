/*
 * Appends fixed-width export files for the employees at list positions AnMin to AnMax of one firm.
 * For each employee and each month from von to bis, the constructor keeps the settled payroll
 * versions whose Betriebsnummer was requested. It renders a personal-data record with ErzeugeDSAN
 * and a payroll record with ErzeugeDSLA, and groups both by a firm/Betrieb key. Each group gets a
 * header line and is appended to dsan- and dsla- files named by the key's Betriebsnummer.
 * ErzeugeDSAN carries a Knappschaft string across calls for one employee, and ErzeugeDSLA feeds
 * Lohnart errors and warnings into lists that are written out with the collected Krankenkassen
 * after the library is released.
 */
using Addison.Configuration;
using Addison.Business.Lohn.Basis;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RConnect.Definitions;
using RConnect.Definitions.Lohn;

namespace euBP
{
    class Erstellung
    {
        /// <summary>
        /// Formats one protocol line and files it as an error, or as a warning when error is false;
        /// nothing is written to disk here, because the constructor appends both lists to
        /// fehler.dat and warning.dat at its end. With firmNr 7, name "Nord", betrNr "123" and text
        /// "x" the line reads "Mandant 7 Nord (Betriebsnummer 123): x". With firmNr 0 only the text
        /// itself is kept.
        /// </summary>
        private void ProtokollError(uint firmNr, string name, string betrNr, string text, bool error = true)
        {
            string sText;
            if (firmNr > 0)
            {
                sText = "Mandant " + firmNr.ToString();
                sText += " " + name + " (Betriebsnummer " + betrNr + "): " + text;
            }
            else
            {
                sText = text;
            }

            if (error)
            {
                _fehlerListe.Add(sText);
            }
            else
            {
                _warningListe.Add(sText);
            }
        }    
        /// <summary>
        /// Used only in output file names, so every employee of one run appends to the same
        /// dsan-/dsla- file per Betriebsnummer. For a run starting at position 5 that is
        /// dsan-{Betriebsnummer}-5.dat.
        /// </summary>
        private int _AnMin;
        /// <summary>
        /// Directory for every file this class writes. All writes here use File.AppendAllText, so a
        /// rerun into the same directory adds to the existing content.
        /// </summary>
        private string _euBPBasePath;
        /// <summary>
        /// Shared across all employees. It maps a firm/Betrieb key such as "12-3" to the distinct
        /// Krankenkasse names of versions with a requested Betriebsnummer, and each key is written
        /// to its own krankenkassen-{key}.dat at the end.
        /// </summary>
        private Dictionary<string, List<string>> _krankenkassen = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps a key to its Betriebsnummer and is overwritten by every kept version, including
        /// versions whose Betriebsnummer was not requested. The last value stored for a key decides
        /// which file its records go to.
        /// </summary>
        private Dictionary<string, string> _betriebsnummern = new Dictionary<string, string>();
        /// <summary>
        /// Set together with _abbruch whenever GetEUBPLohnarten reports an error in ErzeugeDSLA.
        /// </summary>
        private bool _fehler = false;
        private bool _abbruch = false;
        /// <summary>
        /// Chooses the layout variant. When true, headers carry 06 instead of 05, the DSLA header
        /// drops its N before the count, DSAN gains the Befreiung flag, and DSLA gains the
        /// Gleitzone base twice plus the Kug-Nebeneinkommen field in DBKG.
        /// </summary>
        private bool _eubp2023;
        /// <summary>
        /// Filled only through ProtokollError; errors and warnings are kept in separate lists and
        /// end up in separate files.
        /// </summary>
        private List<string> _fehlerListe = new List<string>();
        private List<string> _warningListe = new List<string>(); 
        /// <summary>
        /// Runs the whole export during construction. AnMin and AnMax are inclusive positions in
        /// the firm's personnel list, von and bis bound the months visited, and betriebsnummern
        /// restricts which versions produce records. If the library cannot be opened (null), the
        /// constructor returns without reading or writing anything.
        /// </summary>
        public Erstellung(string logic, string nameDb, string euBPBasePath, UInt32 firmNr, int AnMin, int AnMax, DateTime von, DateTime bis, List<string> betriebsnummern)
        {
            // The reference date defaults to now; a non-empty Systemzeit entry in section Lohn of
            // the local todebug.ini replaces it. If that text does not parse, TryParse leaves
            // dtSystemzeit at DateTime.MinValue rather than keeping the current time.
            DateTime dtSystemzeit = DateTime.Now;
            string sSystemzeit = IniAccess.GetLokaleEinstellung("Lohn", "Systemzeit", "", "todebug.ini", false);
            if (sSystemzeit != "")
            {
                DateTime.TryParse(sSystemzeit, out dtSystemzeit);
            }

            _eubp2023 = dtSystemzeit.Year >= 2023;
            _eubp2023 = false;

            _AnMin = AnMin;
            _euBPBasePath = euBPBasePath;

            // aktuelle Datenbank (Zielmandant ist Multi-FIRM, daher ohne Mandant)
            DatabaseInformation database = new DatabaseInformation(logic, nameDb);

            // Opens the database with Windows authentication, empty user and password, in
            // exclusive mode. The connection stays open until every employee has been written, and
            // it is released before the summary files are created.
            IBOLibrary oLibrary = ResourceConnection.ConnectToLibrary(ResourceConnection.ConnectionType.enumConnectByWinAuthentification, "", "", database, RConnect.Definitions.Enums.OpenMode.Exclusive);
            if (oLibrary != null)
            {
                // The context returned by Lock is held for the whole employee loop and is disposed
                // before the library itself.
                IContext context = oLibrary.Lock();

                ILohnGlobal oLohnGlobal = oLibrary.GetGlobalProjectData(ProjektSachgebiet.Lohn, 0) as ILohnGlobal;
                if (oLohnGlobal != null)
                {
                    ILohnFirma oLohnFirma = oLohnGlobal.GetLohnFirma(firmNr);

                    if (oLohnFirma != null)
                    {
                        oLohnGlobal.InitLohnFelder();

                        var personalliste = oLohnFirma.GetPersonalListe();
                        // Walks the personnel list by position: GetAt(AnMin) fetches the first
                        // employee, then GetNext is called once for each further employee. With
                        // AnMin 0 and AnMax 2 the loop handles positions 0, 1 and 2, and it stops
                        // early if the list returns null.
                        IPersonal oPersonal = personalliste.GetAt(AnMin);
                        // The counter advances at the end of the body, not in the for header, so
                        // GetNext is called only while the next position is still within AnMax.
                        for (int an = AnMin; (oPersonal != null && an <= AnMax);)
                        {
                            // Key (String aus Mandantennummer+"-"+Mandantenname) , Value (Liste mit Lohnart-Strings)
                            Dictionary<string, List<string>> dictDSLA = new Dictionary<string, List<string>>();
                            // Holds the DSAN and DSLA records of the current employee per
                            // firm/Betrieb key. Both dictionaries are rebuilt for each employee,
                            // so every employee gets its own header line per key in the files.
                            Dictionary<string, List<string>> dictDSAN = new Dictionary<string, List<string>>();
                            // This value stays empty, while s always starts with the firm number.
                            // The comparison below is therefore true for each kept version, and
                            // ErzeugeDSAN runs for every one of them.
                            string sSvMerkBack = string.Empty;
                            // Holds the last DBKN block of this employee and is passed by ref to
                            // ErzeugeDSAN. It is reset per employee, so one employee's Knappschaft
                            // data never carries over to the next.
                            string sKnappschaftCompare = string.Empty;
                            // Steps with AddMonths, which keeps the day of von but clamps it in
                            // short months. Starting on 31 January, the loop visits 28 February in
                            // a non-leap year and then 28 March, so the day can only drift down.
                            // The loop ends once dt passes bis.
                            for (DateTime dt = von; dt <= bis; dt = dt.AddMonths(1))
                            {
                                var versionen = oPersonal.GetVersionen(dt);
                                // sortiert: abrechnugsmonat (älteste zuerst) und Version (älteste zuerst)
                                // = aeltesteZuerst
                                versionen.Sort((IPersonalVersion v1, IPersonalVersion v2) =>
                               {
                                   // Orders by AbrechnungsMonat, then by Version, both ascending;
                                   // the neighbour checks below rely on this order.
                                   return v1.AbrechnungsMonat == v2.AbrechnungsMonat ? (v1.Version < v2.Version ? -1 : 1) : (v1.AbrechnungsMonat < v2.AbrechnungsMonat ? -1 : 1);
                               }
                                );

                                for (int i = 0; i < versionen.Count; i++)
                                {
                                    IPersonalVersion oPV = versionen[i];
                                    // Among neighbours with the same AbrechnungsMonat and the same
                                    // Abrechnungszeitpunkt, only the last one is kept. Example:
                                    // for (Jan, v1, t1), (Jan, v2, t1), (Jan, v3, t2), v1 is
                                    // skipped because v2 shares t1, while v2 and v3 are kept
                                    // because their times differ.
                                    if (i + 1 < versionen.Count)
                                    {
                                        IPersonalVersion oNextPV = versionen[i + 1];
                                        if (oPV.AbrechnungsMonat == oNextPV.AbrechnungsMonat
                                            && oPV.Abrechnungszeitpunkt == oNextPV.Abrechnungszeitpunkt
                                            && oPV.Version <= oNextPV.Version)
                                        {
                                            continue;
                                        }
                                    }

                                    // Mirror check against the predecessor: a version is also
                                    // skipped when the previous one has the same month and time
                                    // but a higher version number.
                                    if (i > 0)
                                    {
                                        IPersonalVersion oPreviousPV = versionen[i - 1];
                                        if (oPV.AbrechnungsMonat == oPreviousPV.AbrechnungsMonat
                                            && oPV.Abrechnungszeitpunkt == oPreviousPV.Abrechnungszeitpunkt
                                            && oPV.Version < oPreviousPV.Version)
                                        {
                                            continue;
                                        }
                                    }

                                    // Abtestversionen benötigen wir nicht (neuerdings sind ja auch Abtestversionen gekennzeichnet)
                                    if (oPV.Abgerechnet && !oPV.Vortrag)
                                    {
                                        // rollbackte Versionen nicht
                                        if (!oPV.IsNullAbgerechnet || oPV.Version != 1)
                                        {
                                            // Only versions with payroll movements in their own
                                            // AbrechnungsMonat and a Personengruppe other than 998
                                            // produce records. The test just above drops a version
                                            // only when it is both IsNullAbgerechnet and version
                                            // 1; every higher version passes it.
                                            if (oPV.GetLohnBewegungenCount(oPV.AbrechnungsMonat) > 0 && oPV.GetPersonengruppe() != 998)
                                            {
                                                // The key is the firm number, extended by "-" and
                                                // the Betrieb's internal number when the version has
                                                // a Betrieb, e.g. "12-3". In that case the display
                                                // name also switches from the firm name to the
                                                // Betrieb name. The Betrieb is disposed right
                                                // afterwards, and only its strings are kept.
                                                string s = oLohnFirma.GetFirmNr().ToString();
                                                string sName = oLohnFirma.GetName();
                                                using (ILohnBetrieb oBetrieb = oPV.GetBetrieb())
                                                {
                                                    if (oBetrieb != null)
                                                    {
                                                        s += "-" + oBetrieb.GetInterneNr();
                                                        sName = oBetrieb.GetName();
                                                    }
                                                }

                                                // Recorded before the Betriebsnummer filter, so
                                                // every key maps to a Betriebsnummer even when its
                                                // versions are not exported. The file loops after
                                                // the months look up this map for each key they
                                                // write.
                                                var betrNr = oPV.GetBetriebsnummer();
                                                _betriebsnummern[s] = betrNr;
                                                // nur Versionen der Versendungsbetriebsnummern
                                                if (betriebsnummern.Contains(betrNr))
                                                {
                                                    // Krankenkassen für den Krankenkassentest sammeln
                                                    string sKasse = oPV.GetKrankenkasse(false, false);
                                                    // Empty Krankenkasse names are ignored, and each
                                                    // name is stored only once per key.
                                                    if (!string.IsNullOrEmpty(sKasse))
                                                    {
                                                        if (!_krankenkassen.ContainsKey(s))
                                                        {
                                                            _krankenkassen[s] = new List<string>();
                                                        }
                                                        if (!_krankenkassen[s].Contains(sKasse))
                                                        {
                                                            _krankenkassen[s].Add(sKasse);
                                                        }
                                                    }

                                                    //DateiErzeugen DSAN
                                                    if ((sSvMerkBack != s) || (i == versionen.Count - 1))
                                                    {
                                                        //Fixen String erstellen
                                                        string sAN = ErzeugeDSAN(oPV, oPersonal, ref sKnappschaftCompare, firmNr, sName);

                                                        // A new DSAN record is added only if it differs from
                                                        // the key's last record after the first 25
                                                        // characters. Those characters are the 8-character
                                                        // AbrechnungsMonat and the 17-character
                                                        // Abrechnungszeitpunkt that ErzeugeDSAN writes
                                                        // first. Consecutive versions with unchanged
                                                        // personal data therefore yield one DSAN record. A
                                                        // change back to an older state still adds a record,
                                                        // because only the last record is compared.
                                                        if (!dictDSAN.ContainsKey(s))
                                                        {
                                                            dictDSAN[s] = new List<string>();
                                                            dictDSAN[s].Add(sAN);
                                                        }
                                                        else if (!dictDSAN[s].Last().Substring(25).Equals(sAN.Substring(25)))
                                                        {
                                                            //Es wurde vom letzten string noch nichts hinzugefügt
                                                            dictDSAN[s].Add(sAN);
                                                        }
                                                    }
                                                    //Fixen String erstellen
                                                    string sLA = ErzeugeDSLA(oPV, firmNr, sName);
                                                    //Datei DSLA Save
                                                    if (!dictDSLA.ContainsKey(s))
                                                    {
                                                        // Unlike DSAN, a DSLA record is added for each kept
                                                        // version of a requested Betriebsnummer.
                                                        dictDSLA[s] = new List<string>();
                                                    }
                                                    dictDSLA[s].Add(sLA);
                                                }
                                            }
                                        }
                                    }
                                }

                                // The versions are disposed once the month is handled; the
                                // dictionaries already hold plain strings.
                                foreach (var x in versionen)
                                    x.Dispose();
                            }

                            // zwei Dateien, eins mit DSANEUBP und mit diesem Key, das zweite mit DSLAEUBP und diesem Key
                            foreach (var x in dictDSAN)
                            {
                                // K! hier dann wirklich pro Datei immer einen Header schreiben und die Klammern wegzulassen
                                StringBuilder sb = new StringBuilder();
                                // Header layout: the 9-character type DSANEUBP, two fixed
                                // 15-character fields, the layout code (06 or 05 by _eubp2023), a
                                // 17-character creation time, and two 0 flags. Then come the key
                                // (100), the personnel and running number (20), the RV number (12)
                                // and a 3-digit record count, followed by the records, an E and a
                                // line break.
                                sb.Append("DSANEUBP ");
                                sb.Append("22032953".PadRight(15, ' '));
                                sb.Append("66667777".PadRight(15, ' '));
                                //('06'), wenn EUBP_X2023 >= 2023 ('05')
                                if (_eubp2023)
                                {
                                    sb.Append("06");
                                }
                                else
                                {
                                    sb.Append("05");
                                }
                                // FFF drops trailing zeros of the milliseconds, so the text can be
                                // shorter than 17 characters, and padding with 0 restores them. At
                                // 10:15:30.500 the 14 digits up to the seconds are followed by 5,
                                // which is padded to 500; at exactly .000 three zeros are
                                // appended.
                                sb.Append(DateTime.Now.ToString("yyyyMMddHHmmssFFF").PadRight(17, '0'));
                                sb.Append("0");
                                sb.Append("0");
                                sb.Append(x.Key.Left(100).PadRight(100, ' '));
                                // Personnel number and running number are joined with a hyphen,
                                // e.g. 1042-1, and left-aligned in 20 characters.
                                sb.Append((oPersonal.Nummer.ToString() + "-" + oPersonal.LaufendeNummer.ToString()).Left(20).PadRight(20, ' '));
                                sb.Append(oPersonal.RvVersNr.Left(12).PadRight(12, ' '));
                                // The record count is written as 3 digits with leading zeros, so 7
                                // becomes 007.
                                sb.Append(x.Value.Count.ToString().Left(3).PadLeft(3, '0'));
                                foreach (var s in x.Value)
                                    sb.Append(s);
                                sb.Append("E");
                                sb.Append(Environment.NewLine);
                                // The file name uses the Betriebsnummer last stored for the key
                                // together with _AnMin. Keys with the same Betriebsnummer
                                // therefore share one file, and each employee's block is appended
                                // after the previous ones.
                                File.AppendAllText(Path.Combine(_euBPBasePath, string.Format("dsan-{0}-{1}.dat", _betriebsnummern[x.Key], _AnMin)), sb.ToString());
                            }

                            //Datei DSLA Save
                            foreach (var x in dictDSLA)
                            {
                                StringBuilder sb = new StringBuilder();
                                // K! hier dann wirklich pro Datei immer einen Header schreiben und die Klammern wegzulassen
                                sb.Append("DSLAEUBP ");
                                // Same header as DSAN, apart from the type DSLAEUBP and the count
                                // part further down.
                                sb.Append("22032953".PadRight(15, ' '));
                                sb.Append("66667777".PadRight(15, ' '));
                                // ('06'), wenn EUBP_X2023 >= 2023 ('05')
                                if (_eubp2023)
                                {
                                    sb.Append("06");
                                }
                                else
                                {
                                    sb.Append("05");
                                }
                                sb.Append(DateTime.Now.ToString("yyyyMMddHHmmssFFF").PadRight(17, '0'));
                                sb.Append("0");
                                sb.Append("0");
                                sb.Append(x.Key.Left(100).PadRight(100, ' '));
                                sb.Append((oPersonal.Nummer.ToString() + "-" + oPersonal.LaufendeNummer.ToString()).Left(20).PadRight(20, ' '));
                                sb.Append(oPersonal.RvVersNr.Left(12).PadRight(12, ' '));
                                // In the 05 layout an N precedes the count; the 06 layout omits
                                // it.
                                if (!_eubp2023)
                                {
                                    sb.Append("N");
                                }
                                // The DSLA count has 4 digits, one more than the DSAN count, so 12
                                // becomes 0012.
                                sb.Append(x.Value.Count.ToString().PadLeft(4, '0'));
                                foreach (var s in x.Value)
                                    sb.Append(s);
                                sb.Append("E");
                                sb.Append(Environment.NewLine);
                                File.AppendAllText(Path.Combine(_euBPBasePath, string.Format("dsla-{0}-{1}.dat", _betriebsnummern[x.Key], _AnMin)), sb.ToString());
                            }

                            // The employee is disposed only after both files are written, because
                            // the headers read Nummer, LaufendeNummer and RvVersNr from it.
                            oPersonal.Dispose();

                            // The increment comes before the range check, so GetNext is skipped
                            // once the last position is passed, and the loop condition then ends
                            // on an > AnMax.
                            if (++an <= AnMax)
                            {
                                oPersonal = personalliste.GetNext();
                            }
                        }

                        // Disposal runs from the innermost object outwards: firm, global data,
                        // context, then the library.
                        oLohnFirma.Dispose();
                    } // if Firma

                    oLohnGlobal.Dispose();
                }

                context.Dispose();
                // Connect freigeben
                oLibrary.Dispose();
                oLibrary = null;

                // Writes one file per key, e.g. krankenkassen-12-3.dat, with the key on the first
                // line and one Krankenkasse per following line. Because the file is appended to, a
                // rerun writes the key line again below the old content.
                if (_krankenkassen.Count > 0)
                {
                    foreach (var x in _krankenkassen)
                    {
                        string sFilename = Path.Combine(_euBPBasePath, "krankenkassen-" + x.Key + ".dat");
                        File.AppendAllText(sFilename, x.Key + Environment.NewLine);
                        foreach (var s in x.Value)
                            File.AppendAllText(sFilename, s + Environment.NewLine);
                    }
                }

                // Errors gathered by ProtokollError for all employees are appended, one per line.
                if (_fehlerListe.Count > 0)
                {
                    string sFilename = Path.Combine(_euBPBasePath, "fehler.dat");
                    foreach (var x in _fehlerListe)
                        File.AppendAllText(sFilename, x + Environment.NewLine);
                }

                if (_warningListe.Count > 0)
                {
                    string sFilename = Path.Combine(_euBPBasePath, "warning.dat");
                    foreach (var x in _warningListe)
                        File.AppendAllText(sFilename, x + Environment.NewLine);
                }
            } // if Library
        }

        /// <summary>DSAN - Versionsbezogene Zusatzdaten der Bezüge</summary>
        /// <param name="version">Version mit Personen-Zusatzdaten</param>
        /// <param name="personal">Personal - RKennung, Lohnnummern, RV-Nr.</param>
        /// <param name="sKnappschaftCompare">Behandlung Knappschaft</param>
        /// <returns>Fixen String für eUBP</returns>
        public string ErzeugeDSAN(IPersonalVersion version, IPersonal personal, ref string sKnappschaftCompare, UInt32 firmNr, string name)
        {
            // mehrfach verwendete Methode
            string GetWert(double wert, int nachkommastellen, int laenge, bool vorzeichen)
            {
                // Local number formatter for DSAN. Values below 0.01 in magnitude become laenge
                // spaces; other values are scaled by 10^nachkommastellen and rounded by the F0
                // format. With vorzeichen the sign takes one position; otherwise the sign is
                // dropped and only the magnitude is written. Examples: 1.5 with (1, 3, false)
                // gives 15, written 015; -12.34 with (2, 11, true) gives -0000001234.
                string s;
                if (Math.Abs(wert) >= 0.01)
                {
                    wert *= Math.Pow(10, nachkommastellen);
                    string sBetrag = Math.Abs(wert).ToString("F0");
                    if (vorzeichen)
                    {
                        if (wert < 0)
                            s = "-";
                        else
                            s = "+";

                        s += sBetrag.Left(laenge - 1).PadLeft(laenge - 1, '0');
                    }
                    else
                        s = sBetrag.Left(laenge).PadLeft(laenge, '0');
                }
                else
                    s = String.Empty.PadRight(laenge, ' ');

                return s;
            }

            // The record starts with the 8-character AbrechnungsMonat and the 17-character
            // Abrechnungszeitpunkt. Because the constructor compares DSAN records only from
            // position 25 onward, everything after these two fields counts as the personal data
            // being compared. Fields have fixed widths: text is left-aligned and padded with
            // spaces.
            StringBuilder sb = new StringBuilder();
            sb.Append(version.AbrechnungsMonat.ToString("yyyyMMdd"));
            sb.Append(version.Abrechnungszeitpunkt.ToString("yyyyMMddHHmmssFFF").PadRight(17, '0'));
            // Old and new personnel numbers appear only when they are positive; zero or below
            // gives 20 spaces.
            sb.Append(personal.NummerAlt > 0 ? personal.NummerAlt.ToString().Left(20).PadRight(20, ' ') : String.Empty.PadRight(20, ' '));
            sb.Append(personal.NummerNeu > 0 ? personal.NummerNeu.ToString().Left(20).PadRight(20, ' ') : String.Empty.PadRight(20, ' '));
            // String Eintritt (frühester Eintritt)
            sb.Append(version.GetErsteintritt() != DateTime.MinValue ? version.GetErsteintritt().ToString("yyyyMMdd").PadRight(8, ' ') : String.Empty.PadRight(8, ' '));
            sb.Append(version.GetEintritt().ToString("yyyyMMdd").PadLeft(8, '0'));
            // String Austritt
            sb.Append(version.GetAustritt() != DateTime.MinValue ? version.GetAustritt().ToString("yyyyMMdd").PadRight(8, ' ') : String.Empty.PadRight(8, ' '));
            sb.Append(version.GetNachname().Left(30).PadRight(30, ' '));
            sb.Append(version.GetGeburtsname().Left(30).PadRight(30, ' '));
            sb.Append(version.GetVorname().Left(30).PadRight(30, ' '));
            // Geschlecht
            switch (version.GetGeschlecht().Left(1).ToUpper())
            {
                // Only the first character of the Geschlecht text, upper-cased, is examined. M, W
                // and D pass through unchanged, and any other value becomes X.
                case "M":
                    sb.Append("M");
                    break;
                case "W":
                    sb.Append("W");
                    break;
                case "D":
                    sb.Append("D");
                    break;
                default:
                    sb.Append("X");
                    break;
            }
            sb.Append(version.GetLaenderkennzeichen().Left(3).PadRight(3, ' '));
            sb.Append(version.GetPLZ().Left(10).PadRight(10, ' '));
            sb.Append(version.GetOrt().Left(34).PadRight(34, ' '));
            // The street is limited to 33 characters and is followed by 9 blanks, a block this
            // record leaves empty.
            sb.Append(version.GetStrasse(true).Left(33).PadRight(33, ' '));
            sb.Append(String.Empty.PadRight(9, ' '));
            sb.Append(version.GetEUVersNr().Left(20).PadRight(20, ' '));
            // Dates equal to DateTime.MinValue count as unset and are written as 8 spaces; set
            // dates are written as yyyyMMdd.
            sb.Append(version.GetGeburtsdatum() != DateTime.MinValue ? version.GetGeburtsdatum().ToString("yyyyMMdd").PadLeft(8, '0') : String.Empty.PadRight(8, ' '));
            sb.Append(version.GetGeburtsort().Left(34).PadRight(34, ' '));
            sb.Append(version.GetStaatsangehoerigkeit().Left(3).PadRight(3, ' '));
            sb.Append(version.GetTodesdatum() != DateTime.MinValue ? version.GetTodesdatum().ToString("yyyyMMdd").PadLeft(8, '0') : String.Empty.PadRight(8, ' '));
            sb.Append(version.GetRechtskreis().Left(1).PadRight(1, ' '));
            // Boolean flags in this record are written as J for true and N for false.
            sb.Append(version.GetPVSachsen() ? "J" : "N");
            sb.Append(version.GetKontonummer().Left(10).PadRight(10, ' '));
            sb.Append(version.GetBLZ().Left(8).PadRight(8, ' '));
            sb.Append(version.GetIBAN().Left(34).PadRight(34, ' '));
            sb.Append(version.GetBIC().Left(11).PadRight(11, ' '));
            sb.Append(version.GetSteuerklasse().Left(1).PadRight(1, ' '));
            sb.Append(version.GetKirchensteuerpflicht() ? "J" : "N");
            // Kinderfreibetrag uses one decimal in 3 digits, so 1.5 gives 015. Steuerfreibetrag
            // uses two decimals in 10 digits, so 250 gives 0000025000. Values below 0.01 leave
            // either field blank.
            sb.Append(GetWert(version.GetKinderfreibetrag(), 1, 3, false));
            sb.Append(GetWert(version.GetSteuerfreibetrag(), 2, 10, false));
            // Replaces õ, ³ and ¯ by ä, ü and ß, and no-break spaces by plain spaces. This happens
            // after padding, but each replacement swaps one character for one, so the field stays
            // 25 characters wide.
            sb.Append(version.GetTaetigkeit().Left(25).PadRight(25, ' ').Replace("õ", "ä").Replace("³", "ü").Replace("¯", "ß").Replace('\u00A0', ' '));
            sb.Append(version.GetTaetigkeitsschluessel().Left(9).PadRight(9, ' '));
            // Personengruppe is written as 3 digits with leading zeros, so 9 becomes 009; the four
            // Beitragsgruppen that follow are single digits.
            sb.Append(version.GetPersonengruppe().ToString().Left(3).PadLeft(3, '0'));
            sb.Append(version.GetBeitragsgruppeKV().ToString().Left(1).PadLeft(1, '0'));
            sb.Append(version.GetBeitragsgruppeRV(false).ToString().Left(1).PadLeft(1, '0'));
            sb.Append(version.GetBeitragsgruppeAV().ToString().Left(1).PadLeft(1, '0'));
            sb.Append(version.GetBeitragsgruppePV().ToString().Left(1).PadLeft(1, '0'));
            sb.Append(version.GetGeringverdiener() ? "J" : "N");
            sb.Append(version.GetMehrfachbeschaeftigung() ? "J" : "N");
            sb.Append(version.GetMehrfachbezug() ? "J" : "N");
            // Statuskennzeichen is written only when it is above zero; otherwise the position
            // holds a single space.
            sb.Append(version.GetStatuskennzeichen() > 0 ? version.GetStatuskennzeichen().ToString().Left(1).PadLeft(1, '0') : String.Empty.PadRight(1, ' '));
            sb.Append(version.GetKrankenkasse(false, false).Left(15).PadRight(15, ' '));
            sb.Append(version.GetUmlagekasse().Left(15).PadRight(15, ' '));
            // Private KV and PV contributions are written as signed cents in 11 characters, so
            // 350.00 gives +0000035000; below 0.01 the field is 11 spaces.
            sb.Append(GetWert(version.GetBeitragKVPrivat(), 2, 11, true));
            sb.Append(GetWert(version.GetBeitragPVPrivat(), 2, 11, true));
            sb.Append(version.GetVersorgungswerk().Left(15).PadRight(15, ' '));
            // One-digit Zusatzversorgung code: 1 when öffentlicher Dienst is set, 2 for ZVBau, 0
            // otherwise. öffentlicher Dienst wins if both are set.
            if (version.GetOefentlicherDienst())
                sb.Append("1");
            else if (version.GetZVBau())
                sb.Append("2");
            else
                sb.Append("0");
            sb.Append(version.GetNameZusatzversorgung().Left(35).PadRight(35, ' '));
            sb.Append(version.GetBaulohn() ? "J" : "N");
            // Weekly hours use two decimals in 4 digits: 40 hours become 4000 and 38.5 hours
            // become 3850.
            sb.Append(GetWert(version.GetWoechentlicheArbeitszeit(), 2, 4, false));
            sb.Append(version.GetGleitzone(false, false) ? "J" : "N");
            // Only the 2023 layout has this extra flag, so every following position shifts by one
            // character between the layouts.
            if (_eubp2023)
            {
                sb.Append(version.GetBefreiungVersicherungspflicht109() ? "J" : "N");
            }
            sb.Append(version.GetVerzichtANAnteilRV() ? "J" : "N");
            // Exactly one of the next two positions holds J or N, depending on the Eintritt year.
            // Before 2013 the first position carries VerzichtRVFreiheit and the second is blank;
            // from 2013 on the first is blank and the second carries VerzichtRVPflicht. An
            // Eintritt in 2015 gives a space followed by J or N.
            if (version.GetEintritt().Year < 2013)
                sb.Append(version.GetVerzichtRVFreiheit() ? "J" : "N");
            else
                sb.Append(" ");
            if (version.GetEintritt().Year >= 2013)
                sb.Append(version.GetVerzichtRVPflicht() ? "J" : "N");
            else
                sb.Append(" ");
            sb.Append(version.GetWertguthaben() ? "J" : "N");
            sb.Append(version.GetElterneigenschaft() ? "J" : "N");
            sb.Append(version.GetKindergeld() ? "J" : "N");
            sb.Append(version.GetVersorgungsbezug() ? "J" : "N");
            sb.Append(version.GetRentenbezug() ? "J" : "N");
            sb.Append(version.GetKennzeichenATZ().ToString().Left(1).PadLeft(1, '0'));
            sb.Append(version.GetATZAlt() ? "J" : "N");
            sb.Append(version.GetATZBeginn() != DateTime.MinValue ? version.GetATZBeginn().ToString("yyyyMMdd").PadLeft(8, '0') : String.Empty.PadRight(8, ' '));
            sb.Append(version.GetATZEnde() != DateTime.MinValue ? version.GetATZEnde().ToString("yyyyMMdd").PadLeft(8, '0') : String.Empty.PadRight(8, ' '));
            sb.Append(version.GetFreistellungsphaseBeginn() != DateTime.MinValue ? version.GetFreistellungsphaseBeginn().ToString("yyyyMMdd").PadLeft(8, '0') : String.Empty.PadRight(8, ' '));
            sb.Append(version.GetKnappschaft() ? "J" : "N");
            // A fixed N is written at this position in every record.
            sb.Append("N");
            List<string> traeger, GTS, GTSBGTraeger;
            List<int> proz;
            List<string> betriebsnummern;
            traeger = version.GetBGTraeger();
            // From AbrechnungsMonat 2023 onward, the BG numbers come from GetBGUnternehmensNrs;
            // before that they come from GetBGMnr.
            betriebsnummern = version.AbrechnungsMonat.Year >= 2023 ? version.GetBGUnternehmensNrs() : version.GetBGMnr();
            GTS = version.GetGTS();
            GTSBGTraeger = version.GetBGGTS();
            proz = version.GetGTSProzent();
            // The number of BG entries is taken from the percentage list and written as one digit.
            // Each entry then writes Träger (15), number (20), GTS Träger (15), GTS (8) and
            // percentage (3), i.e. 61 characters. Text lists that are shorter than the percentage
            // list are filled with blanks.
            sb.Append(proz.Count.ToString().Left(1).PadLeft(1, '0'));
            for (int i = 0; i < proz.Count; i++)
            {
                sb.Append(i < traeger.Count ? traeger[i].Left(15).PadRight(15, ' ') : String.Empty.PadRight(15, ' '));
                sb.Append(i < betriebsnummern.Count ? betriebsnummern[i].Left(20).PadRight(20, ' ') : String.Empty.PadRight(20, ' '));
                sb.Append(i < GTSBGTraeger.Count ? GTSBGTraeger[i].Left(15).PadRight(15, ' ') : String.Empty.PadRight(15, ' '));
                sb.Append(i < GTS.Count ? GTS[i].Left(8).PadRight(8, ' ') : String.Empty.PadRight(8, ' '));
                sb.Append(proz[i].ToString().Left(3).PadLeft(3, '0'));
            }

            // DBKN is a block, not a multiple
            if (version.GetKnappschaft())
            {
                // Entspricht DBKP, aber nicht (bzw. nur einmal zur Wiederholungs- und Rollbackerkennung im Background) senden
                sb.Append("DBKN");
                // DBKN content: month as MM, Knappschaft Tätigkeit (5), 4 spaces, and the
                // Besonderheit as produced by ToString. It ends with the Austritt date and a
                // 2-digit Abkehrgrund, or with 10 spaces when there is no Austritt.
                string s = version.AbrechnungsMonat.ToString("MM");
                s += version.GetKnappschaftTaetigkeit().Left(5).PadRight(5, ' ');
                s += string.Empty.PadRight(4, ' ');
                s += version.GetKnappschaftBesonderheit().ToString();
                if (version.GetAustritt() != DateTime.MinValue)
                {
                    s += version.GetAustritt().ToString("yyyyMMdd");
                    s += version.GetKnappschaftAbkehrgrund().Left(2).PadLeft(2, '0');
                }
                else
                {
                    s += string.Empty.PadRight(10, ' ');
                }
                // k: Hinzugefügt für Sonderabrechnung 18.12.2019, wobei Abtestversion und aktuelle Version die gleiche Date hatten. Protokollausgabe bereinigt ...
                if (sKnappschaftCompare.Length > 2 && sKnappschaftCompare.Substring(2).Equals(s.Substring(2)))
                {
                    // When everything after the two month digits matches the block kept from an
                    // earlier call for this employee, the earlier block is written again, month
                    // included; otherwise the new block replaces it. With unchanged data, January
                    // and February both carry 01. If the rest of the record is unchanged too, the
                    // DSAN records then match from position 25 on, and the constructor keeps only
                    // the first.
                    sb.Append(sKnappschaftCompare);
                }
                else
                {
                    sKnappschaftCompare = s;
                    sb.Append(sKnappschaftCompare);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Renders one payroll record for a version. It writes a period and correction prefix and
        /// then, if the version has an Abrechnung, totals, contributions, Lohnarten and the
        /// optional blocks DBFZ, DBKG, DBAT, DBWO and DBWW in that order. J/N flags written before
        /// the Lohnarten announce which optional blocks follow. Errors and warnings from
        /// GetEUBPLohnarten are logged with firmNr and name.
        /// </summary>
        public string ErzeugeDSLA(IPersonalVersion version, UInt32 firmNr, string name)
        {
            // mehrfach verwendete Methode
            string GetWert(double wert, int nachkommastellen, int laenge, bool vorzeichen, bool numerisch)
            {
                // Works like the DSAN formatter, except for values below 0.01. With numerisch such
                // a value becomes zeros; otherwise it becomes spaces, and with vorzeichen a
                // leading + comes first. GetWert(0.0, 2, 11, true, true) gives + and ten zeros,
                // while GetWert(0.0, 2, 11, true, false) gives + and ten spaces, which is how the
                // zeroed fields below are written.
                string s;
                if (Math.Abs(wert) >= 0.01)
                {
                    wert *= Math.Pow(10, nachkommastellen);
                    string sBetrag = Math.Abs(wert).ToString("F0");
                    if (vorzeichen)
                    {
                        if (wert < 0)
                            s = "-";
                        else
                            s = "+";

                        s += sBetrag.Left(laenge - 1).PadLeft(laenge - 1, '0');
                    }
                    else
                        s = sBetrag.Left(laenge).PadLeft(laenge, '0');
                }
                else
                {
                    if (numerisch)
                    {
                        s = vorzeichen ? "+".PadRight(laenge, '0') : String.Empty.PadRight(laenge, '0');
                    }
                    else
                    {
                        s = vorzeichen ? "+".PadRight(laenge, ' ') : String.Empty.PadRight(laenge, ' ');
                    }
                }
                return s;
            }

            StringBuilder sb = new StringBuilder();
            // Prefix: AbrechnungsMonat (6), first and last billing day (2 each), VerrechnungsMonat
            // (6), E for version 1 or K for later versions, the 17-character time and 00, 36
            // characters in all. A version without an Abrechnung returns only this prefix.
            sb.Append(version.AbrechnungsMonat.ToString("yyyyMM"));
            sb.Append(version.ErsterAbrechnungstag.ToString().PadLeft(2, '0'));
            sb.Append(version.LetzterAbrechnungstag.ToString().PadLeft(2, '0'));
            sb.Append(version.VerrechnungsMonat.ToString("yyyyMM"));
            //Unterscheidung in der Protokolldatei zwischen Erstmeldung (E) und Korrektur (K)
            sb.Append(version.Version > 1 ? "K" : "E");
            sb.Append(version.Abrechnungszeitpunkt.ToString("yyyyMMddHHmmssFFF").PadRight(17, '0'));
            sb.Append("00");

            IPersonalAbrechnung abrechnung = version.GetAbrechnung();
            if (abrechnung != null)
            {
                // Einmalzahlung(en) in den Versorgungswerken berücksichtigt
                sb.Append(abrechnung.GetBetrag("SVEBZVJ") >= 0.01 ? "J" : "N");
                // Day counts are converted with Convert.ToInt32, which rounds halves to the even
                // number (2.5 gives 2), and are written as 2 digits.
                sb.Append(Convert.ToInt32(abrechnung.GetBetrag("KVTage")).ToString().Left(2).PadLeft(2, '0'));
                sb.Append(Convert.ToInt32(abrechnung.GetBetrag("RVTage")).ToString().Left(2).PadLeft(2, '0'));
                sb.Append(Convert.ToInt32(abrechnung.GetBetrag("AVTage")).ToString().Left(2).PadLeft(2, '0'));
                // The PV day field repeats the KV days when a PV Beitragsgruppe is set; without
                // one it is 00.
                sb.Append(version.GetBeitragsgruppePV() > 0 ? Convert.ToInt32(abrechnung.GetBetrag("KVTage")).ToString().Left(2).PadLeft(2, '0') : "00");
                sb.Append(Convert.ToInt32(abrechnung.GetBetrag("Steuertage")).ToString().Left(2).PadLeft(2, '0'));
                // This flag is inverted: N when the version has Elterneigenschaft, J when it has
                // none.
                sb.Append(version.GetElterneigenschaft() ? "N" : "J");
                sb.Append("EUR");
                sb.Append(GetWert(abrechnung.GetBetrag("GeringfPauschLohnSteuer"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("Gesamtbrutto"), 2, 11, true, true));
                sb.Append(GetWert(abrechnung.GetBetrag("SVBruttoLfd"), 2, 11, true, false));
                // Einmalzahlungsanteil wegen Versorgungswerken ...
                double dFaktor = Math.Abs(abrechnung.GetBetrag("GeringfSteuerbrutto")) >= 0.01 ? abrechnung.GetBetrag("GeringfSteuerbrutto") - abrechnung.GetBetrag("SVEinmalbezug") - abrechnung.GetBetrag("SVEBZVJ") : 0.0;
                // When GeringfSteuerbrutto is non-zero, its part beyond SVEinmalbezug and SVEBZVJ
                // is added to the running Steuerbrutto. Further down, those two amounts are added
                // to Einmalbezug, so the whole GeringfSteuerbrutto is split over the two fields.
                // With 500, 100 and 0, the running field gains 400 and the Einmalbezug field gains
                // 100.
                sb.Append(GetWert(abrechnung.GetBetrag("SteuerbruttoLfd") + dFaktor, 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KVBruttoLfd") + abrechnung.GetBetrag("FiktKVIfSG"), 2, 11, true, false));
                // With a Versorgungswerk set, this and the other RV amounts are written as + and
                // spaces instead of their values.
                sb.Append(string.IsNullOrEmpty(version.GetVersorgungswerk()) ? GetWert(abrechnung.GetBetrag("RVBruttoLfd") + abrechnung.GetBetrag("FiktRVIfSG"), 2, 11, true, false) : GetWert(0.0, 2, 11, true, false));   // Versorgungswerk
                sb.Append(GetWert(abrechnung.GetBetrag("AVBruttoLfd") + abrechnung.GetBetrag("FiktAVIfSG"), 2, 11, true, false));
                sb.Append(version.GetBeitragsgruppePV() > 0 ? GetWert(abrechnung.GetBetrag("PVBruttoLfd") + abrechnung.GetBetrag("FiktPVIfSG"), 2, 11, true, false) : GetWert(0.0, 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("Umlagebrutto"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("InsolvenzbruttoLfd"), 2, 11, true, false));
                // Up to 2015 the BG field is BGBruttoGek; from 2016 it is the sum of BG92Entgelt1
                // to BG92Entgelt9. Both variants are numerisch, so a zero is written as + and ten
                // zeros.
                if (version.AbrechnungsMonat.Year < 2016)
                {
                    sb.Append(GetWert(abrechnung.GetBetrag("BGBruttoGek"), 2, 11, true, true));
                }
                else
                {
                    // ab 2016 Summe der Beitragsgruppen, Fixer String "C1BD02" der alten eUmbP entfällt
                    double anzahlBG = abrechnung.GetBetrag("BG92Entgelt1") + abrechnung.GetBetrag("BG92Entgelt2") +
                                      abrechnung.GetBetrag("BG92Entgelt3") + abrechnung.GetBetrag("BG92Entgelt4") +
                                      abrechnung.GetBetrag("BG92Entgelt5") + abrechnung.GetBetrag("BG92Entgelt6") +
                                      abrechnung.GetBetrag("BG92Entgelt7") + abrechnung.GetBetrag("BG92Entgelt8") +
                                      abrechnung.GetBetrag("BG92Entgelt9");

                    sb.Append(GetWert(anzahlBG, 2, 11, true, true));
                }
                sb.Append(GetWert(abrechnung.GetBetrag("LohnsteuerLfd"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("SolidarzuschLfd"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KirchSteuerLfd"), 2, 11, true, false));
                // Die fehlenden Einträge für einzusparende KV-Beiträge im Versorgungswerk werden nicht im Aufbau,
                // sondern erst im Abbau (restlicher Block) berücksichtigt.
                sb.Append(GetWert(abrechnung.GetBetrag("KVLFDAG") - abrechnung.GetBetrag("KVLFDAGZusatz") - abrechnung.GetBetrag("KVWAGAGOhneZusatz") - abrechnung.GetBetrag("KVKugAGOhneZusatz"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KVAGZusatz") - abrechnung.GetBetrag("KVAGZusatzLJ") - abrechnung.GetBetrag("KVWAGAGZusatz") - abrechnung.GetBetrag("KVKugAGZusatz"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KVLFDANOhneZusatz"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KVLFDANZusatz"), 2, 11, true, false));
                sb.Append(string.IsNullOrEmpty(version.GetVersorgungswerk()) ? GetWert(abrechnung.GetBetrag("RVAG") - abrechnung.GetBetrag("RVAGLJ") - abrechnung.GetBetrag("RVAtzAG") - abrechnung.GetBetrag("RVAtzAGLJ") - abrechnung.GetBetrag("RVWAGAG") - abrechnung.GetBetrag("RVKugAG"), 2, 11, true, false) : GetWert(0.0, 2, 11, true, false));
                sb.Append(string.IsNullOrEmpty(version.GetVersorgungswerk()) ? GetWert(abrechnung.GetBetrag("RVLFDAN"), 2, 11, true, false) : GetWert(0.0, 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("AVLFDAG"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("AVLFDAN"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("PVLFDAG") - abrechnung.GetBetrag("PVWAGAG") - abrechnung.GetBetrag("PVKugAG"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("PVLFDAN"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("Umlage1Lfd"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("Umlage2Lfd"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("UmlageIGLfd"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("SVEinmalbezug"), 2, 11, true, false));
                // Einmalzahlungsanteil wegen Versorgungswerken ...
                double dFaktorEinmal = Math.Abs(abrechnung.GetBetrag("GeringfSteuerbrutto")) >= 0.01 ? abrechnung.GetBetrag("SVEinmalbezug") + abrechnung.GetBetrag("SVEBZVJ") : 0.0;
                sb.Append(GetWert(abrechnung.GetBetrag("Einmalbezug") + dFaktorEinmal, 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("EBZLohnsteuer"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("EBZSolidarzusch"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("EBZKirchSteuer"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KVEBZverbeitr") + abrechnung.GetBetrag("KVVerbVJ"), 2, 11, true, false));
                sb.Append(string.IsNullOrEmpty(version.GetVersorgungswerk()) ? GetWert(abrechnung.GetBetrag("RVEBZverbeitr") + abrechnung.GetBetrag("RVVerbVJ"), 2, 11, true, false) : GetWert(0.0, 2, 11, true, false));   // Versorgungswerk
                sb.Append(GetWert(abrechnung.GetBetrag("AVEBZverbeitr") + abrechnung.GetBetrag("AVVerbVJ"), 2, 11, true, false));
                sb.Append(version.GetBeitragsgruppePV() > 0 ? GetWert(abrechnung.GetBetrag("KVEBZverbeitr") + abrechnung.GetBetrag("KVVerbVJ"), 2, 11, true, false) : GetWert(0.0, 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("UmlageIGEBZ") + abrechnung.GetBetrag("UmlageIGVJ"), 2, 11, true, false));
                if (_eubp2023)
                {
                    // Only in the 2023 layout: the largest of the four Gleitzone bases for PV, AV,
                    // KV and RV, so 800, 750, 0 and 800 give 800. The same value is written again
                    // after the previous-year sums below.
                    sb.Append(GetWert(Math.Max(abrechnung.GetBetrag("GleitzBemGrundlage_PV"), Math.Max(abrechnung.GetBetrag("GleitzBemGrundlage_AV"), Math.Max(abrechnung.GetBetrag("GleitzBemGrundlage_KV"), abrechnung.GetBetrag("GleitzBemGrundlage_RV")))), 2, 11, true, false));
                }
                sb.Append(GetWert(abrechnung.GetBetrag("KVAGOhneZusatzLJ") + abrechnung.GetBetrag("KVAGOhneZusatzVJ"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KVAGZusatzLJ") + abrechnung.GetBetrag("KVAGZusatzVJ"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KVANOhneZusatzLJ") + abrechnung.GetBetrag("KVANOhneZusatzVJ"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KVANZusatzLJ") + abrechnung.GetBetrag("KVANZusatzVJ"), 2, 11, true, false));
                sb.Append(string.IsNullOrEmpty(version.GetVersorgungswerk()) ? GetWert(abrechnung.GetBetrag("RVAGLJ") + abrechnung.GetBetrag("RVAGVJ"), 2, 11, true, false) : GetWert(0.0, 2, 11, true, false));
                sb.Append(string.IsNullOrEmpty(version.GetVersorgungswerk()) ? GetWert(abrechnung.GetBetrag("RVANLJ") + abrechnung.GetBetrag("RVANVJ"), 2, 11, true, false) : GetWert(0.0, 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("AVAGLJ") + abrechnung.GetBetrag("AVAGVJ"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("AVANLJ") + abrechnung.GetBetrag("AVANVJ"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("PVAGLJ") + abrechnung.GetBetrag("PVAGVJ"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("PVANLJ") + abrechnung.GetBetrag("PVANVJ"), 2, 11, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("UmlIGLJ") + abrechnung.GetBetrag("UmlIGVJ"), 2, 11, true, false));
                if (_eubp2023)
                {
                    sb.Append(GetWert(Math.Max(abrechnung.GetBetrag("GleitzBemGrundlage_PV"), Math.Max(abrechnung.GetBetrag("GleitzBemGrundlage_AV"), Math.Max(abrechnung.GetBetrag("GleitzBemGrundlage_KV"), abrechnung.GetBetrag("GleitzBemGrundlage_RV")))), 2, 11, true, false));
                }
                sb.Append(GetWert(version.GetHinzurechnungsbetragMonat(), 2, 11, true, false));
                // Parameter für die Bauwirtschaft; sind die Lohnarten zu groß => Dump
                // - Resturlaub Vorjahr (Bestand zum 01.01. des Jahres vorhandener Urlaub)     -9,999999.99  9,999999.99
                // - verbrauchter Urlaub (genommener Urlaub) im lfd Jahr                       -99999.99  99999.99
                // - Resturlaub (aktuell vorhandener Urlaub)                                   -9,999999.99  9,999999.99
                // - unbezahlter Urlaub                                                        -99999.99  99999.99
                sb.Append(version.GetBaulohn() ? GetWert(version.GetResturlaubVorjahr(), 2, 6, true, false) : String.Empty.PadRight(6, ' '));
                // The Urlaub fields are filled only for Baulohn and are blank otherwise.
                // Resturlaub fields are signed in 6 characters and the others unsigned in 5: 12.5
                // days give +01250, and 3 days give 00300.
                sb.Append(version.GetBaulohn() ? GetWert(version.GetUrlaubGenommen(), 2, 5, false, false) : String.Empty.PadRight(5, ' '));
                sb.Append(version.GetBaulohn() ? GetWert(version.GetResturlaub(), 2, 6, true, false) : String.Empty.PadRight(6, ' '));
                sb.Append(version.GetBaulohn() ? GetWert(version.GetUrlaubUnbezahlt(), 2, 5, false, false) : String.Empty.PadRight(5, ' '));
                sb.Append(GetWert(abrechnung.GetBetrag("Nettobetrag"), 2, 11, true, true));
                sb.Append(GetWert(abrechnung.GetBetrag("Zahlbetrag"), 2, 11, true, true));
                // Whole-day counts use no decimals and a signed width of 3, so 21 days give +21;
                // zero days give + and two spaces.
                sb.Append(GetWert(abrechnung.GetBetrag("ArbTage"), 0, 3, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("FehlTage"), 0, 3, true, false));
                // Paid and productive hours are written only for Baulohn; otherwise 0.0 is passed,
                // which writes + and five spaces.
                sb.Append(GetWert(version.GetBaulohn() ? abrechnung.GetBetrag("BezahlteStd") : 0.0, 2, 6, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KrankTage"), 0, 3, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("KrankStd"), 2, 6, true, false));

                sb.Append(GetWert(version.GetBaulohn() ? abrechnung.GetBetrag("ProduktivStd") : 0.0, 2, 6, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("BezUebStd"), 2, 6, true, false));
                sb.Append(GetWert(abrechnung.GetBetrag("DoppelbesteuerungsAb"), 2, 11, true, false));

                List<string> errors = null, warnings = null;
                // Errors and warnings come back through the two ref lists. Each error also sets
                // _abbruch and _fehler, but the record is still built and returned.
                var eUBPLohnarten = abrechnung.GetEUBPLohnarten(ref errors, ref warnings);
                foreach (var error in errors)
                {
                    ProtokollError(firmNr, name, version.GetBetriebsnummer(), error);
                    _abbruch = true;
                    _fehler = true;
                }

                foreach (var warning in warnings)
                {
                    ProtokollError(firmNr, name, version.GetBetriebsnummer(), warning, false);
                }

                // The Lohnart count is written as 3 digits. It is followed by J/N flags for
                // Fehlzeiten, AA, Altersteilzeit, Wertguthaben Ost and Wertguthaben West, then a
                // fixed N. Each J corresponds to a block appended after the Lohnarten.
                sb.Append(eUBPLohnarten.Count.ToString().Left(3).PadLeft(3, '0'));

                // The row count of this Fehlzeiten table decides both the flag here and whether
                // the DBFZ block is written later.
                DataTable dt = version.GetFehlzeiten(true, true);
                sb.Append(dt.Rows.Count > 0 ? "J" : "N");

                // AA is flagged when any Kug or WAG amount is at least 0.01; negative amounts do
                // not count. The split into Ost and West also selects the code written in DBKG.
                bool bAAOst = (abrechnung.GetBetrag("KugAusbezahlt") >= 0.01 || abrechnung.GetBetrag("KugAA") >= 0.01 || abrechnung.GetBetrag("KugKrankAA") >= 0.01 || abrechnung.GetBetrag("KrkGHoehKugDM") >= 0.01);
                //StdWest nur Abrechnungsarten werden als AA oder Urlaub WESTDEUTSCHLAND gekennzeichnet
                bool bAAWest = abrechnung.GetBetrag("WAGAusbezahlt") >= 0.01 || abrechnung.GetBetrag("SKugAA") >= 0.01 ||
                                abrechnung.GetBetrag("SKugKrankAA") >= 0.01 || abrechnung.GetBetrag("KrkGHoehWAGDM") >= 0.01;

                sb.Append(bAAOst || bAAWest ? "J" : "N");

                sb.Append(version.GetATZAlt() || version.GetATZNeu() ? "J" : "N");
                sb.Append(abrechnung.GetWertguthabenOst() ? "J" : "N");
                sb.Append(abrechnung.GetWertguthabenWest() ? "J" : "N");
                sb.Append("N");

                foreach (KeyValuePair<string, EUBPLohnart> kv in eUBPLohnarten)
                {
                    // Each Lohnart entry holds: number (15), name (100), eight one-character
                    // codes, quantity (signed 8, 2 decimals), Faktor (signed 13, 4 decimals),
                    // Zuschlag (signed 6) and three signed 11-character amounts. For those amounts
                    // a zero becomes + and zeros; a Faktor of 1.25 becomes +000000012500.
                    sb.Append(kv.Value.Nummer.Left(15).PadRight(15, ' '));
                    sb.Append(kv.Value.Name.Left(100).PadRight(100, ' '));
                    sb.Append(kv.Value.Herkunft.PadLeft(1, ' '));
                    sb.Append(kv.Value.Verwendung.PadLeft(1, ' '));
                    sb.Append(kv.Value.KennzeichenBrutto.PadLeft(1, ' '));
                    sb.Append(kv.Value.KennzeichenSV.PadLeft(1, ' '));
                    sb.Append(kv.Value.KennzeichenUV.PadLeft(1, ' '));
                    sb.Append(kv.Value.KennzeichenSteuer.PadLeft(1, ' '));
                    sb.Append(kv.Value.KennzeichenSteuerPflicht.PadLeft(1, ' '));
                    sb.Append(kv.Value.KennzeichenPauschalsteuer.PadLeft(1, ' '));
                    sb.Append(GetWert(kv.Value.dBezahlteMenge, 2, 8, true, false));
                    sb.Append(GetWert(kv.Value.dFaktor, 4, 13, true, false));
                    sb.Append(GetWert(kv.Value.dZuschlag, 2, 6, true, false));
                    sb.Append(GetWert(kv.Value.dGesamtbetrag, 2, 11, true, true));
                    sb.Append(GetWert(kv.Value.dSteuerbetrag, 2, 11, true, true));
                    sb.Append(GetWert(kv.Value.dSVBetrag, 2, 11, true, true));
                } // foreach kv

                // Fehlzeiten?
                if (dt.Rows.Count > 0)
                {
                    // DBFZ layout: tag, row count as 2 digits, then per row column 2 in 10
                    // characters, column 3 in 200, and the day numbers of columns 0 and 1 as 2
                    // digits each. Columns are read by index, so the table's column order matters,
                    // and both date columns must convert through Convert.ToDateTime.
                    sb.Append("DBFZ");
                    sb.Append(dt.Rows.Count.ToString().PadLeft(2, '0'));
                    foreach (DataRow row in dt.Rows)
                    {
                        sb.Append(Convert.ToString(row[2]).PadRight(10, ' '));
                        sb.Append(Convert.ToString(row[3]).PadRight(200, ' '));
                        sb.Append(Convert.ToDateTime(row[0]).Day.ToString().PadLeft(2, '0'));
                        sb.Append(Convert.ToDateTime(row[1]).Day.ToString().PadLeft(2, '0'));
                    }
                }

                // AA oder Urlaub ...
                if (bAAOst || bAAWest)
                {
                    sb.Append("DBKG");
                    // Writes 0 when Ost amounts exist, even if West amounts exist as well; 1 is
                    // written only when West amounts stand alone.
                    sb.Append(bAAOst ? "0" : "1");
                    //Die tariflichen Arbeitsstunden müssen mit 2 NKstellen angegeben werden!
                    sb.Append(GetWert(abrechnung.GetBetrag("TarifStd"), 2, 5, false, true));

                    //Im Wochenstunden-Feld der DSKG dürfen nur KK-freie Stunden angegeben werden.
                    //WAGStd sind alle sozialversicherungspflichtigen Stunden (inkl. Urlaub KK-frei)
                    //=> WAGKKStd und ÜberstundenKK müssen abgezogen werden.
                    //Auch wenn das Sinn zu machen scheint, dürfen Fehlzeiten Stunden (KK-frei, Meldung 3 (Urlaub))
                    //nicht vorher im WA-Gentgelt abgezogen werden => sind KK-freie Stunden
                    double dWAGStd = abrechnung.GetBetrag("WAGStunden");
                    double dWAGKKStd = abrechnung.GetBetrag("WAGKKStd");
                    double dUebKKStd = abrechnung.GetBetrag("UebKKStd");
                    double dKugAAStd = abrechnung.GetBetrag("KugAAStd") + abrechnung.GetBetrag("KugStd");
                    double dKugKKStd = abrechnung.GetBetrag("KugKKStd");
                    // The KK parts cancel out, so the total equals WAGStunden + KugKKStd +
                    // KugAAStd + KugStd. Example: WAG 100, WAGKK 10, UebKK 5, KugKK 8, KugAA 20
                    // and Kug 0 give 85 without KK, 23 with KK and 128 in all. That total is
                    // written as 12800 in 5 unsigned digits.
                    double dWAGStdOhneKK = dWAGStd - dWAGKKStd - dUebKKStd;
                    double dWAGStdMitKK = dKugKKStd + dWAGKKStd + dUebKKStd;
                    double dStdKaIfSV = dWAGStdOhneKK + dWAGStdMitKK + dKugAAStd;

                    sb.Append(GetWert(dStdKaIfSV, 2, 5, false, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("FiktKVKug") + abrechnung.GetBetrag("FiKVSKUG"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("FiktRVKug") + abrechnung.GetBetrag("FiRVSKUG"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("FiktKVKug") + abrechnung.GetBetrag("FiKVSKUG"), 2, 11, true, true)); //PV!

                    sb.Append(GetWert(abrechnung.GetBetrag("FiRVBehinderte"), 2, 11, true, false));

                    if (_eubp2023)
                    {
                        sb.Append(GetWert(abrechnung.GetBetrag("KugNebeneinkommenAngerechnet"), 2, 11, true, false));
                    }

                    // The last four fields sum the Beh, WAG and Kug employer parts: KV without
                    // Zusatzbeitrag, then RV, PV and the KV Zusatzbeitrag. They are numerisch, so
                    // zero sums are written as + and zeros.
                    sb.Append(GetWert(abrechnung.GetBetrag("KVBehAGOhneZusatz") + abrechnung.GetBetrag("KVWAGAGOhneZusatz") + abrechnung.GetBetrag("KVKugAGOhneZusatz"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("RVBehAG") + abrechnung.GetBetrag("RVWAGAG") + abrechnung.GetBetrag("RVKugAG"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("PVBehAG") + abrechnung.GetBetrag("PVWAGAG") + abrechnung.GetBetrag("PVKugAG"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("KVBehAGZusatz") + abrechnung.GetBetrag("KVWAGAGZusatz") + abrechnung.GetBetrag("KVKugAGZusatz"), 2, 11, true, true));
                } // AA

                // Altersteilzeit ...
                if (version.GetATZAlt() || version.GetATZNeu())
                {
                    // DBAT is written when either old or new Altersteilzeit applies, and it starts
                    // with a fixed 1.
                    sb.Append("DBAT");
                    sb.Append("1");
                    sb.Append(GetWert(abrechnung.GetBetrag("AtzAufstockung"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("FiktRVAtz"), 2, 11, true, true));
                    // RVAtzAG lands in this field only for new ATZ and in a later field only for
                    // old ATZ; with both flags set it appears in both positions.
                    sb.Append(GetWert(version.GetATZNeu() ? abrechnung.GetBetrag("RVAtzAG") : 0.0, 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgerVWPflWGStoer") + abrechnung.GetBetrag("SVLuftAbgerRVPflWGStoer"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftStammWGRestOst") + abrechnung.GetBetrag("SVLuftStammWGSVAGRestOst") + abrechnung.GetBetrag("SVLuftStammWGRest") + abrechnung.GetBetrag("SVLuftStammWGSVAGRest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftStammWGRestOst") + abrechnung.GetBetrag("SVLuftStammWGSVAGRestOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftStammWGRest") + abrechnung.GetBetrag("SVLuftStammWGSVAGRest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragKVWertguthaben"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragRVWertguthaben"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragAVWertguthaben"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragPVWertguthaben"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragUVWertguthaben"), 2, 11, true, false));
                    sb.Append(GetWert(version.GetATZAlt() ? abrechnung.GetBetrag("RVAtzAG") : 0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("AtzRegelentgelt"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftKVLuftDez") + abrechnung.GetBetrag("SVLuftKVLuftDezOst"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftRVLuftDez") + abrechnung.GetBetrag("SVLuftRVLuftDezOst"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAVLuftDez") + abrechnung.GetBetrag("SVLuftAVLuftDezOst"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftPVLuftDez") + abrechnung.GetBetrag("SVLuftPVLuftDezOst"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftKVLuftVJ") + abrechnung.GetBetrag("SVLuftKVLuftVJOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftRVLuftVJ") + abrechnung.GetBetrag("SVLuftRVLuftVJOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAVLuftVJ") + abrechnung.GetBetrag("SVLuftAVLuftVJOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftPVLuftVJ") + abrechnung.GetBetrag("SVLuftPVLuftVJOst"), 2, 11, true, false));

                } // ATZ
                if (abrechnung.GetWertguthabenOst())
                {
                    // DBWO and DBWW share one layout for the Ost and West amounts. Each starts
                    // with a fixed 1 and the remaining stock, followed by amounts per branch and
                    // zero placeholders at fixed positions. The placeholders are written as + and
                    // spaces, except one Dez placeholder written as + and zeros, and each block
                    // closes with a 1.
                    sb.Append("DBWO");
                    sb.Append("1");//Ergänzung
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftStammWGRestOst") + abrechnung.GetBetrag("SVLuftStammWGSVAGRestOst"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragKVWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragRVWertguthabenOst"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_3 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragAVWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragPVWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragUVWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragKVANOhneZusatzWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragKVANZusatzWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragRVANWertguthabenOst"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_10 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragAVANWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragPVANWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragKVAGOhneZusatzWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragKVAGZusatzWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragRVAGWertguthabenOst"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_16 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragAVAGWertguthabenOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragPVAGWertguthabenOst"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_19 = 0 Fixer String 
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftKVLuftDezOst"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftRVLuftDezOst"), 2, 11, true, true));
                    //EU_BP_KOMH3_BD02_22 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAVLuftDezOst"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftPVLuftDezOst"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgKVLuftVJOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgRVLuftVJOst"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_27 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgAVLuftVJOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgPVLuftVJOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftWGRestOst") + abrechnung.GetBetrag("SVLuftWGSVAGAufbOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftWGRestAbbOst") + abrechnung.GetBetrag("SVLuftWGSVAGAbbOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftKVLuftEGAOst") + abrechnung.GetBetrag("SVLuftKVLuftEGAVJOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftRVLuftEGAOst") + abrechnung.GetBetrag("SVLuftRVLuftEGAVJOst"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_34 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAVLuftEGAOst") + abrechnung.GetBetrag("SVLuftAVLuftEGAVJOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftPVLuftEGAOst") + abrechnung.GetBetrag("SVLuftPVLuftEGAVJOst"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgerVWPflWGStoerOst") + abrechnung.GetBetrag("SVLuftAbgerRVPflWGStoerOst"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftStammWGSVAGRestOst"), 2, 11, true, true));
                    sb.Append("1"); //Ergänzung MBD v1.6
                }
                if (abrechnung.GetWertguthabenWest())
                {
                    sb.Append("DBWW");
                    sb.Append("1");//Ergänzung
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftStammWGRest") + abrechnung.GetBetrag("SVLuftStammWGSVAGRest"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragKVWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragRVWertguthabenWest"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_3 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragAVWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragPVWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BetragUVWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragKVANOhneZusatzWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragKVANZusatzWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragRVANWertguthabenWest"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_10 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragAVANWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragPVANWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragKVAGOhneZusatzWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragKVAGZusatzWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragRVAGWertguthabenWest"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_16 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragAVAGWertguthabenWest"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("BeitragPVAGWertguthabenWest"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_19 = 0 Fixer String 
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftKVLuftDez"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftRVLuftDez"), 2, 11, true, true));
                    //EU_BP_KOMH3_BD02_22 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAVLuftDez"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftPVLuftDez"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgKVLuftVJ"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgRVLuftVJ"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_27 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgAVLuftVJ"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgPVLuftVJ"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftWGRest") + abrechnung.GetBetrag("SVLuftWGSVAGAufb"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftWGRestAbb") + abrechnung.GetBetrag("SVLuftWGSVAGAbb"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftKVLuftEGA") + abrechnung.GetBetrag("SVLuftKVLuftEGAVJ"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftRVLuftEGA") + abrechnung.GetBetrag("SVLuftRVLuftEGAVJ"), 2, 11, true, false));
                    //EU_BP_KOMH3_BD02_34 = 0 Fixer String
                    sb.Append(GetWert(0.0, 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAVLuftEGA") + abrechnung.GetBetrag("SVLuftAVLuftEGAVJ"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftPVLuftEGA") + abrechnung.GetBetrag("SVLuftPVLuftEGAVJ"), 2, 11, true, false));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftAbgerVWPflWGStoer") + abrechnung.GetBetrag("SVLuftAbgerRVPflWGStoer"), 2, 11, true, true));
                    sb.Append(GetWert(abrechnung.GetBetrag("SVLuftStammWGSVAGRest"), 2, 11, true, true));
                    sb.Append("1"); //Ergänzung MBD v1.6
                }

                // The Abrechnung is disposed only after every block has read its amounts.
                abrechnung.Dispose();
            } // abrechnung

            return sb.ToString();
        }

        /// <summary>
        /// Static form of the DSLA formatter with the same rules for zero, sign and width; it can
        /// be called without an instance and does not depend on _eubp2023.
        /// </summary>
        internal static string FormatWert(double wert, int nachkommastellen, int laenge, bool vorzeichen, bool numerisch)
        {
            string s;
            if (Math.Abs(wert) >= 0.01)
            {
                wert *= Math.Pow(10, nachkommastellen);
                string sBetrag = Math.Abs(wert).ToString("F0");
                if (vorzeichen)
                {
                    if (wert < 0)
                        s = "-";
                    else
                        s = "+";

                    // The sign takes one of the laenge positions: 1234.5 with (2, 11, true)
                    // becomes 123450 and is written as +0000123450.
                    s += sBetrag.Left(laenge - 1).PadLeft(laenge - 1, '0');
                }
                else
                    s = sBetrag.Left(laenge).PadLeft(laenge, '0');
            }
            else
            {
                if (numerisch)
                {
                    // For values below 0.01, numerisch selects zeros over spaces: (0.0, 2, 5,
                    // false, true) gives 00000, while (0.0, 2, 5, false, false) gives five spaces.
                    s = vorzeichen ? "+".PadRight(laenge, '0') : String.Empty.PadRight(laenge, '0');
                }
                else
                {
                    s = vorzeichen ? "+".PadRight(laenge, ' ') : String.Empty.PadRight(laenge, ' ');
                }
            }
            return s;
        }
    }
}
