/*
 * Builds a small payroll database as XML in a new temporary folder, runs the euBP entry point on
 * it as from the command line, and checks what lands in the output folder: the fixed-width dsan
 * and dsla files, the insurer lists and the two log files. Version, Personal and Datenbank nest
 * the XML in the shape the stub RConnect.Lohn reads: Lohn, Firma, Betrieb and Personal, then
 * Version elements holding Lohnart, Betrag and Fehlzeit children. Export chains Datenbank with the
 * program run, and only the constructor test calls Erstellung directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace euBP.Tests
{
    public class ErstellungTests
    {
        /// <summary>
        /// Verwendung is set, so GetEUBPLohnarten accepts this Lohnart; added twice to one version,
        /// its amounts are merged and a duplicate warning is reported.
        /// </summary>
        private static readonly XElement Gehalt = XElement.Parse("<Lohnart Nummer='1000' Name='Gehalt' Herkunft='1' Verwendung='1' Gesamtbetrag='3000.00' SVBetrag='3000.00' />");

        /// <summary>Eine abgerechnete Version für Januar 2022 in Betrieb 1; attribute ersetzen die Vorgaben.</summary>
        private static XElement Version(string attribute, params XElement[] inhalt)
        {
            XElement version = XElement.Parse("<Version Version='1' AbrechnungsMonat='2022-01-01' VerrechnungsMonat='2022-01-01' Abrechnungszeitpunkt='2022-01-28T10:00:00' "
                + "ErsterAbrechnungstag='1' LetzterAbrechnungstag='31' Abgerechnet='true' Betrieb='1' Betriebsnummer='11111111' Personengruppe='101' Nachname='Muster' Krankenkasse='AOK' />");
            // The override string is parsed as the attributes of a throwaway element, so it must
            // be valid XML attribute syntax; an empty string changes nothing.
            foreach (XAttribute a in XElement.Parse("<a " + attribute + " />").Attributes())
                version.SetAttributeValue(a.Name, a.Value);
            // Any content replaces Gehalt entirely, so a version given only a Betrag element has
            // no Lohnart at all.
            version.Add(inhalt.Length > 0 ? inhalt : new[] { Gehalt });
            return version;
        }

        private static XElement Personal(int nummer, params XElement[] versionen)
        {
            return new XElement("Personal", new XAttribute("Nummer", nummer), new XAttribute("LaufendeNummer", 1), new XAttribute("RvVersNr", "12010180M001"), versionen);
        }

        /// <summary>Schreibt die Datenbank Lohn.xml des Mandanten 1 in einen neuen Ordner und gibt ihn zurück.</summary>
        private static string Datenbank(params XElement[] personal)
        {
            // A Guid-named folder per call keeps each test's database and output apart from every
            // other test and run.
            string ordner = Path.Combine(Path.GetTempPath(), "euBP-" + Guid.NewGuid());
            Directory.CreateDirectory(ordner);
            // FirmNr 1 is the company the run asks for. GetBetrieb looks up a version's Betrieb
            // attribute among these two Betrieb elements through Parent.Parent, so Personal
            // elements must sit directly under Firma.
            new XElement("Lohn", new XElement("Firma", new XAttribute("FirmNr", 1), new XAttribute("Name", "Test GmbH"),
                XElement.Parse("<Betrieb InterneNr='1' Name='Werk Nord' />"), XElement.Parse("<Betrieb InterneNr='2' Name='Werk Sued' />"), personal))
                .Save(Path.Combine(ordner, "Lohn.xml"));
            return ordner;
        }

        /// <summary>Startet euBP wie von der Kommandozeile auf der Datenbank; gibt den Ausgabeordner zurück.</summary>
        private static string Export(params XElement[] personal)
        {
            string ordner = Datenbank(personal);
            // The output folder is created before the run; the constructor test shows that a
            // missing one throws.
            string ausgabe = Directory.CreateDirectory(Path.Combine(ordner, "aus")).FullName;
            // The arguments are the database folder and name (the stub opens folder/Lohn.xml),
            // company 1, "0;9", the dates 2022-01-01 and 2022-03-01, the output folder and the
            // Betriebsnummern to export. Invoke runs Main in this process, and an exception from
            // it would come back wrapped in TargetInvocationException.
            typeof(Erstellung).Assembly.EntryPoint.Invoke(null, new object[] { new[] { ordner, "Lohn", "1", "0;9", "2022-01-01", "2022-03-01", ausgabe, "11111111;22222222" } });
            return ausgabe;
        }

        private static string Lesen(string ausgabe, string datei)
        {
            return File.ReadAllText(Path.Combine(ausgabe, datei));
        }

        [Fact]
        public void Dsan_SchreibtKopfUndStammdatensatz()
        {
            string ausgabe = Export(Personal(100, Version("Vorname='Max' Eintritt='2020-04-01'")));

            string zeile = Lesen(ausgabe, "dsan-11111111-0.dat");
            Assert.StartsWith("DSANEUBP 22032953       66667777       05", zeile);
            // The dates 2022-01-01 and 2022-01-28T10:00:00 appear as 20220101 and
            // 20220128100000000, the latter down to milliseconds.
            Assert.Contains("1-1".PadRight(100) + "100-1".PadRight(20) + "12010180M001" + "001" + "20220101" + "20220128100000000", zeile);
            Assert.Contains("20200401" + "        " + "Muster".PadRight(30) + "".PadRight(30) + "Max".PadRight(30) + "X", zeile);
            Assert.EndsWith("E" + Environment.NewLine, zeile);
        }

        [Fact]
        public void Dsla_SchreibtLohnartenUndBloecke()
        {
            string ausgabe = Export(Personal(100, Version("ATZNeu='true' WertguthabenOst='true' WertguthabenWest='true'",
                XElement.Parse("<Betrag Name='Gesamtbrutto' Wert='3000' />"), XElement.Parse("<Betrag Name='KugAusbezahlt' Wert='350' />"),
                XElement.Parse("<Betrag Name='AtzAufstockung' Wert='520' />"), Gehalt,
                XElement.Parse("<Lohnart Nummer='1200' Name='Abzug' Herkunft='1' Verwendung='2' Gesamtbetrag='-12.5' />"),
                XElement.Parse("<Fehlzeit Von='2022-01-10' Bis='2022-01-12' Schluessel='K' Text='Krankheit' />"))));

            string zeile = Lesen(ausgabe, "dsla-11111111-0.dat");
            Assert.StartsWith("DSLAEUBP ", zeile);
            Assert.Contains("12010180M001" + "N0001" + "2022010131202201E20220128100000000", zeile);
            // Amounts are written in cents with a sign and ten digits: 3000 becomes +0000300000,
            // AtzAufstockung 520 becomes +0000052000, and the Lohnart amount -12.5 becomes
            // -0000001250.
            Assert.Contains("EUR+          +0000300000", zeile);
            Assert.Contains("002JJJJJN" + "1000".PadRight(15) + "Gehalt".PadRight(100) + "11", zeile);
            Assert.Contains("1200".PadRight(15) + "Abzug".PadRight(100) + "12      +       +            +     -0000001250", zeile);
            // The Fehlzeit from the 10th to the 12th ends in 1012, after its key padded to 10 and
            // its text padded to 200.
            Assert.Contains("DBFZ01" + "K".PadRight(10) + "Krankheit".PadRight(200) + "1012", zeile);
            Assert.Contains("DBKG0", zeile);
            Assert.Contains("DBAT1+0000052000", zeile);
            Assert.Contains("DBWO1", zeile);
            Assert.Contains("DBWW1", zeile);
        }

        [Fact]
        public void Krankenkassen_JeMandantUndBetrieb()
        {
            // Person 100 is billed in January, February and March 2022 with AOK, TK and again AOK;
            // person 200 belongs to Betrieb 2.
            string ausgabe = Export(
                Personal(100, Version(""), Version("VerrechnungsMonat='2022-02-01' AbrechnungsMonat='2022-02-01' Krankenkasse='TK'"),
                    Version("VerrechnungsMonat='2022-03-01' AbrechnungsMonat='2022-03-01'")),
                Personal(200, Version("Betrieb='2' Betriebsnummer='22222222' Krankenkasse='AOK'")));

            // There is one list per company and Betrieb, named and headed by company number and
            // Betrieb InterneNr, and it names each insurer once: AOK appears a single time
            // although two months use it.
            Assert.Equal(new[] { "1-1", "AOK", "TK" }, File.ReadAllLines(Path.Combine(ausgabe, "krankenkassen-1-1.dat")));
            Assert.Equal(new[] { "1-2", "AOK" }, File.ReadAllLines(Path.Combine(ausgabe, "krankenkassen-1-2.dat")));
        }

        [Fact]
        public void Protokolle_FehlerInFehlerDatWarnungenInWarningDat()
        {
            // Gehalt twice in one version makes the stub merge the amounts and add a warning; the
            // 9000 Lohnart has no Verwendung, which the stub reports as an error and leaves out.
            string ausgabe = Export(Personal(100, Version("", Gehalt, Gehalt,
                XElement.Parse("<Lohnart Nummer='9000' Name='Sachbezug' Herkunft='1' Gesamtbetrag='50' />"))));

            string fehler = Lesen(ausgabe, "fehler.dat");
            string warnungen = Lesen(ausgabe, "warning.dat");
            Assert.Contains("Mandant 1 Werk Nord (Betriebsnummer 11111111): ", fehler);
            Assert.Contains("9000 Sachbezug", fehler);
            Assert.DoesNotContain("1000", fehler);
            Assert.Contains("1000 Gehalt", warnungen);
            Assert.DoesNotContain("9000", warnungen);
        }

        [Fact]
        public void FehlenderAusgabeordner_WirftDenFehlerDenProgramAbfaengt()
        {
            string ordner = Datenbank(Personal(100, Version("")));

            // The output folder inside the database folder is never created, and the constructor
            // itself throws DirectoryNotFoundException.
            Assert.Throws<DirectoryNotFoundException>(() => new Erstellung(ordner, "Lohn", Path.Combine(ordner, "fehlt"), 1, 0, 9,
                new DateTime(2022, 1, 1), new DateTime(2022, 1, 1), new List<string> { "11111111" }));
        }

        [Fact]
        public void Auswahl_NurAbgerechneteVersionenDerGelistetenBetriebsnummern()
        {
            // Each version has its own Abrechnungszeitpunkt, so the asserted timestamps show which
            // ones reached the dsla file. After the first, each changes one thing: another
            // Betriebsnummer, not billed, Vortrag, IsNullAbgerechnet with Version 1 or 2, no
            // Lohnart, Personengruppe 998, or versions 3 and 2 at one time.
            string ausgabe = Export(
                Personal(100,
                    Version("Abrechnungszeitpunkt='2022-01-28T10:01:00'"),
                    Version("Abrechnungszeitpunkt='2022-01-28T10:02:00' Betriebsnummer='33333333'"),
                    Version("Abrechnungszeitpunkt='2022-01-28T10:03:00' Abgerechnet='false'"),
                    Version("Abrechnungszeitpunkt='2022-01-28T10:04:00' Vortrag='true'"),
                    Version("Abrechnungszeitpunkt='2022-01-28T10:05:00' IsNullAbgerechnet='true'"),
                    Version("Abrechnungszeitpunkt='2022-01-28T10:06:00' IsNullAbgerechnet='true' Version='2'"),
                    Version("Abrechnungszeitpunkt='2022-01-28T10:07:00'", new XElement("Betrag")),
                    Version("Abrechnungszeitpunkt='2022-01-28T10:08:00' Personengruppe='998'"),
                    Version("Abrechnungszeitpunkt='2022-01-28T10:09:00' Version='3'"),
                    Version("Abrechnungszeitpunkt='2022-01-28T10:09:00' Version='2'"),
                    Version("AbrechnungsMonat='2022-01-01' VerrechnungsMonat='2022-03-01' Abrechnungszeitpunkt='2022-03-28T10:10:00' Version='4'")));

            string zeile = Lesen(ausgabe, "dsla-11111111-0.dat");
            Assert.Contains("N0004", zeile);
            Assert.Contains("202201E2022012810010", zeile);
            Assert.Contains("202201K2022012810060", zeile);
            Assert.Contains("202201K2022012810090", zeile);
            Assert.Contains("202203K2022032810100", zeile);
            // 33333333 is not among the exported Betriebsnummern, so no file is written for it.
            Assert.False(File.Exists(Path.Combine(ausgabe, "dsla-33333333-0.dat")));
        }

        [Fact]
        public void Dsan_EinSatzJeStammdatenstandUndKnappschaftBlockJeBetrieb()
        {
            string ausgabe = Export(
                Personal(100,
                    Version(""),
                    Version("AbrechnungsMonat='2022-02-01' VerrechnungsMonat='2022-02-01' Abrechnungszeitpunkt='2022-02-25T10:00:00'"),
                    Version("AbrechnungsMonat='2022-03-01' VerrechnungsMonat='2022-03-01' Abrechnungszeitpunkt='2022-03-25T10:00:00' Nachname='Neumann'")),
                Personal(200,
                    Version("Betrieb='2' Betriebsnummer='22222222' Knappschaft='true' KnappschaftTaetigkeit='12345' KnappschaftBesonderheit='1'"),
                    Version("Betrieb='2' Betriebsnummer='22222222' Knappschaft='true' KnappschaftTaetigkeit='12345' KnappschaftBesonderheit='1' "
                        + "AbrechnungsMonat='2022-02-01' VerrechnungsMonat='2022-02-01' Abrechnungszeitpunkt='2022-02-25T10:00:00'")));

            string zeile = Lesen(ausgabe, "dsan-11111111-0.dat");
            Assert.Contains("100-1".PadRight(20) + "12010180M001" + "002", zeile);
            Assert.Contains("20220101", zeile);
            // February repeats January's data, so no record dated 20220201 is expected; March
            // changes the Nachname and gives a record with Neumann.
            Assert.DoesNotContain("20220201", zeile);
            Assert.Contains("Neumann", zeile);

            string knappschaft = Lesen(ausgabe, "dsan-22222222-0.dat");
            Assert.Contains("1-2".PadRight(100) + "200-1".PadRight(20) + "12010180M001" + "001", knappschaft);
            // Person 200 has the same Knappschaft values in both months, and the DBKN block with
            // them is checked in the file for Betriebsnummer 22222222.
            Assert.Contains("DBKN0112345    1          E", knappschaft);
        }
    }
}
