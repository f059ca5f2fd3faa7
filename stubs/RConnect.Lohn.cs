// Stand-in for the payroll host's RConnect.Lohn: the classes behind the interfaces of
// RConnect.Definitions, reading the payroll database from one XML file. It computes no payroll:
// the amounts are the stored results of the file. See ../shared/stand-in.md and the README.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Addison.Business.Lohn.Basis;
using RConnect.Definitions;
using RConnect.Definitions.Lohn;

namespace RConnect.Lohn
{
    /// <summary>Ein Element der Datenbank; eine Eigenschaft X oder ein Getter GetX liest das Attribut X.</summary>
    public abstract class XmlDaten : IDisposable
    {
        protected readonly XElement _element;

        protected XmlDaten(XElement element)
        {
            _element = element;
        }

        private XAttribute Attribut(string name)
        {
            return _element.Attribute(name.StartsWith("Get") ? name.Substring(3) : name);
        }

        protected string Text([CallerMemberName] string name = null) { return (string)Attribut(name) ?? ""; }
        protected int Ganzzahl([CallerMemberName] string name = null) { return (int?)Attribut(name) ?? 0; }
        protected uint GanzzahlOhneVorzeichen([CallerMemberName] string name = null) { return (uint?)Attribut(name) ?? 0; }
        protected double Wert([CallerMemberName] string name = null) { return (double?)Attribut(name) ?? 0.0; }
        protected bool Kennzeichen([CallerMemberName] string name = null) { return (bool?)Attribut(name) ?? false; }
        protected DateTime Datum([CallerMemberName] string name = null) { return (DateTime?)Attribut(name) ?? DateTime.MinValue; }
        protected List<string> Liste([CallerMemberName] string name = null)
        {
            return Text(name).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public void Dispose() { }
    }

    public class BOLibrary : XmlDaten, IBOLibrary, IContext
    {
        public BOLibrary(XElement lohn) : base(lohn) { }
        public IContext Lock() { return this; }
        public object GetGlobalProjectData(ProjektSachgebiet sachgebiet, int nummer) { return new LohnGlobal(_element); }
    }

    public class LohnGlobal : XmlDaten, ILohnGlobal
    {
        public LohnGlobal(XElement lohn) : base(lohn) { }

        public ILohnFirma GetLohnFirma(uint firmNr)
        {
            XElement firma = _element.Elements("Firma").FirstOrDefault(f => (uint?)f.Attribute("FirmNr") == firmNr);
            return firma != null ? new LohnFirma(firma) : null;
        }

        public void InitLohnFelder() { }
    }

    public class LohnFirma : XmlDaten, ILohnFirma
    {
        public LohnFirma(XElement firma) : base(firma) { }
        public uint GetFirmNr() { return GanzzahlOhneVorzeichen(); }
        public string GetName() { return Text(); }
        public IPersonalListe GetPersonalListe() { return new PersonalListe(_element.Elements("Personal").ToList()); }
    }

    public class LohnBetrieb : XmlDaten, ILohnBetrieb
    {
        public LohnBetrieb(XElement betrieb) : base(betrieb) { }
        public int GetInterneNr() { return Ganzzahl(); }
        public string GetName() { return Text(); }
    }

    public class PersonalListe : IPersonalListe
    {
        private readonly List<XElement> _personal;
        private int _naechster;

        public PersonalListe(List<XElement> personal)
        {
            _personal = personal;
        }

        public IPersonal GetAt(int index)
        {
            _naechster = index + 1;
            return index >= 0 && index < _personal.Count ? new Personal(_personal[index]) : null;
        }

        public IPersonal GetNext() { return GetAt(_naechster); }
    }

    public class Personal : XmlDaten, IPersonal
    {
        public Personal(XElement personal) : base(personal) { }
        public uint Nummer => GanzzahlOhneVorzeichen();
        public uint LaufendeNummer => GanzzahlOhneVorzeichen();
        public string RvVersNr => Text();
        public uint NummerAlt => GanzzahlOhneVorzeichen();
        public uint NummerNeu => GanzzahlOhneVorzeichen();

        /// <summary>Die Versionen, deren Verrechnungsmonat in monat liegt.</summary>
        public List<IPersonalVersion> GetVersionen(DateTime monat)
        {
            return _element.Elements("Version").Select(v => new PersonalVersion(v))
                .Where(v => v.VerrechnungsMonat.Year == monat.Year && v.VerrechnungsMonat.Month == monat.Month)
                .ToList<IPersonalVersion>();
        }
    }

    public class PersonalVersion : XmlDaten, IPersonalVersion
    {
        public PersonalVersion(XElement version) : base(version) { }

        public int Version => Ganzzahl();
        public DateTime AbrechnungsMonat => Datum();
        public DateTime VerrechnungsMonat => Datum();
        public DateTime Abrechnungszeitpunkt => Datum();
        public int ErsterAbrechnungstag => Ganzzahl();
        public int LetzterAbrechnungstag => Ganzzahl();
        public bool Abgerechnet => Kennzeichen();
        public bool Vortrag => Kennzeichen();
        public bool IsNullAbgerechnet => Kennzeichen();

        public int GetLohnBewegungenCount(DateTime monat) { return _element.Elements("Lohnart").Count(); }

        public ILohnBetrieb GetBetrieb()
        {
            XElement betrieb = _element.Parent.Parent.Elements("Betrieb").FirstOrDefault(b => (int?)b.Attribute("InterneNr") == Ganzzahl("Betrieb"));
            return betrieb != null ? new LohnBetrieb(betrieb) : null;
        }

        public DataTable GetFehlzeiten(bool a, bool b)
        {
            DataTable dt = new DataTable("Fehlzeiten");
            dt.Columns.Add("Von", typeof(DateTime));
            dt.Columns.Add("Bis", typeof(DateTime));
            dt.Columns.Add("Schluessel", typeof(string));
            dt.Columns.Add("Text", typeof(string));
            foreach (XElement f in _element.Elements("Fehlzeit"))
                dt.Rows.Add((DateTime)f.Attribute("Von"), (DateTime)f.Attribute("Bis"), (string)f.Attribute("Schluessel") ?? "", (string)f.Attribute("Text") ?? "");
            return dt;
        }

        public IPersonalAbrechnung GetAbrechnung() { return new PersonalAbrechnung(_element); }

        public string GetBetriebsnummer() { return Text(); }
        public int GetPersonengruppe() { return Ganzzahl(); }
        public string GetKrankenkasse(bool a, bool b) { return Text(); }
        public DateTime GetErsteintritt() { return Datum(); }
        public DateTime GetEintritt() { return Datum(); }
        public DateTime GetAustritt() { return Datum(); }
        public string GetNachname() { return Text(); }
        public string GetGeburtsname() { return Text(); }
        public string GetVorname() { return Text(); }
        public string GetGeschlecht() { return Text(); }
        public string GetLaenderkennzeichen() { return Text(); }
        public string GetPLZ() { return Text(); }
        public string GetOrt() { return Text(); }
        public string GetStrasse(bool a) { return Text(); }
        public string GetEUVersNr() { return Text(); }
        public DateTime GetGeburtsdatum() { return Datum(); }
        public string GetGeburtsort() { return Text(); }
        public string GetStaatsangehoerigkeit() { return Text(); }
        public DateTime GetTodesdatum() { return Datum(); }
        public string GetRechtskreis() { return Text(); }
        public bool GetPVSachsen() { return Kennzeichen(); }
        public string GetKontonummer() { return Text(); }
        public string GetBLZ() { return Text(); }
        public string GetIBAN() { return Text(); }
        public string GetBIC() { return Text(); }
        public string GetSteuerklasse() { return Text(); }
        public bool GetKirchensteuerpflicht() { return Kennzeichen(); }
        public double GetKinderfreibetrag() { return Wert(); }
        public double GetSteuerfreibetrag() { return Wert(); }
        public string GetTaetigkeit() { return Text(); }
        public string GetTaetigkeitsschluessel() { return Text(); }
        public int GetBeitragsgruppeKV() { return Ganzzahl(); }
        public int GetBeitragsgruppeRV(bool a) { return Ganzzahl(); }
        public int GetBeitragsgruppeAV() { return Ganzzahl(); }
        public int GetBeitragsgruppePV() { return Ganzzahl(); }
        public bool GetGeringverdiener() { return Kennzeichen(); }
        public bool GetMehrfachbeschaeftigung() { return Kennzeichen(); }
        public bool GetMehrfachbezug() { return Kennzeichen(); }
        public int GetStatuskennzeichen() { return Ganzzahl(); }
        public string GetUmlagekasse() { return Text(); }
        public double GetBeitragKVPrivat() { return Wert(); }
        public double GetBeitragPVPrivat() { return Wert(); }
        public string GetVersorgungswerk() { return Text(); }
        public bool GetOefentlicherDienst() { return Kennzeichen(); }
        public bool GetZVBau() { return Kennzeichen(); }
        public string GetNameZusatzversorgung() { return Text(); }
        public bool GetBaulohn() { return Kennzeichen(); }
        public double GetWoechentlicheArbeitszeit() { return Wert(); }
        public bool GetGleitzone(bool a, bool b) { return Kennzeichen(); }
        public bool GetBefreiungVersicherungspflicht109() { return Kennzeichen(); }
        public bool GetVerzichtANAnteilRV() { return Kennzeichen(); }
        public bool GetVerzichtRVFreiheit() { return Kennzeichen(); }
        public bool GetVerzichtRVPflicht() { return Kennzeichen(); }
        public bool GetWertguthaben() { return Kennzeichen(); }
        public bool GetElterneigenschaft() { return Kennzeichen(); }
        public bool GetKindergeld() { return Kennzeichen(); }
        public bool GetVersorgungsbezug() { return Kennzeichen(); }
        public bool GetRentenbezug() { return Kennzeichen(); }
        public int GetKennzeichenATZ() { return Ganzzahl(); }
        public bool GetATZAlt() { return Kennzeichen(); }
        public bool GetATZNeu() { return Kennzeichen(); }
        public DateTime GetATZBeginn() { return Datum(); }
        public DateTime GetATZEnde() { return Datum(); }
        public DateTime GetFreistellungsphaseBeginn() { return Datum(); }
        public bool GetKnappschaft() { return Kennzeichen(); }
        public string GetKnappschaftTaetigkeit() { return Text(); }
        public int GetKnappschaftBesonderheit() { return Ganzzahl(); }
        public string GetKnappschaftAbkehrgrund() { return Text(); }
        public List<string> GetBGTraeger() { return Liste(); }
        public List<string> GetBGMnr() { return Liste(); }
        public List<string> GetBGUnternehmensNrs() { return Liste(); }
        public List<string> GetGTS() { return Liste(); }
        public List<string> GetBGGTS() { return Liste(); }
        public List<int> GetGTSProzent() { return Liste().Select(int.Parse).ToList(); }
        public double GetHinzurechnungsbetragMonat() { return Wert(); }
        public double GetResturlaubVorjahr() { return Wert(); }
        public double GetUrlaubGenommen() { return Wert(); }
        public double GetResturlaub() { return Wert(); }
        public double GetUrlaubUnbezahlt() { return Wert(); }
    }

    /// <summary>Das gespeicherte Abrechnungsergebnis einer Version.</summary>
    public class PersonalAbrechnung : XmlDaten, IPersonalAbrechnung
    {
        public PersonalAbrechnung(XElement version) : base(version) { }

        public double GetBetrag(string name)
        {
            XElement betrag = _element.Elements("Betrag").FirstOrDefault(b => (string)b.Attribute("Name") == name);
            return betrag != null ? (double)betrag.Attribute("Wert") : 0.0;
        }

        public bool GetWertguthabenOst() { return Kennzeichen(); }
        public bool GetWertguthabenWest() { return Kennzeichen(); }

        public Dictionary<string, EUBPLohnart> GetEUBPLohnarten(ref List<string> errors, ref List<string> warnings)
        {
            errors = new List<string>();
            warnings = new List<string>();
            var lohnarten = new Dictionary<string, EUBPLohnart>();
            foreach (XElement l in _element.Elements("Lohnart"))
            {
                Func<string, string> text = name => (string)l.Attribute(name) ?? "";
                Func<string, double> wert = name => (double?)l.Attribute(name) ?? 0.0;
                string nummer = text("Nummer");
                if (text("Verwendung") == "")
                {
                    errors.Add("Lohnart " + nummer + " " + text("Name") + " hat keine Verwendung");
                }
                else if (lohnarten.ContainsKey(nummer))
                {
                    warnings.Add("Lohnart " + nummer + " " + text("Name") + " ist mehrfach abgerechnet");
                    EUBPLohnart erste = lohnarten[nummer];
                    erste.dBezahlteMenge += wert("BezahlteMenge");
                    erste.dGesamtbetrag += wert("Gesamtbetrag");
                    erste.dSteuerbetrag += wert("Steuerbetrag");
                    erste.dSVBetrag += wert("SVBetrag");
                }
                else
                {
                    lohnarten[nummer] = new EUBPLohnart
                    {
                        Nummer = nummer, Name = text("Name"), Herkunft = text("Herkunft"), Verwendung = text("Verwendung"),
                        KennzeichenBrutto = text("KennzeichenBrutto"), KennzeichenSV = text("KennzeichenSV"),
                        KennzeichenUV = text("KennzeichenUV"), KennzeichenSteuer = text("KennzeichenSteuer"),
                        KennzeichenSteuerPflicht = text("KennzeichenSteuerPflicht"), KennzeichenPauschalsteuer = text("KennzeichenPauschalsteuer"),
                        dBezahlteMenge = wert("BezahlteMenge"), dFaktor = wert("Faktor"), dZuschlag = wert("Zuschlag"),
                        dGesamtbetrag = wert("Gesamtbetrag"), dSteuerbetrag = wert("Steuerbetrag"), dSVBetrag = wert("SVBetrag")
                    };
                }
            }
            return lohnarten;
        }
    }
}
