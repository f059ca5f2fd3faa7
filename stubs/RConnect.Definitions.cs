// Stand-in for the payroll host's RConnect.Definitions: the types and members that euBP calls,
// over the XML database of RConnect.Lohn.cs. See ../shared/stand-in.md and the README.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml.Linq;
using Addison.Business.Lohn.Basis;
using RConnect.Definitions.Enums;
using RConnect.Definitions.Lohn;

namespace RConnect.Definitions.Enums
{
    public enum OpenMode { Exclusive }
}

namespace RConnect.Definitions
{
    public enum ProjektSachgebiet { Lohn }

    public class DatabaseInformation
    {
        public DatabaseInformation(string logic, string nameDb)
        {
            Logic = logic;
            NameDb = nameDb;
        }

        public string Logic { get; }
        public string NameDb { get; }
    }

    public interface IContext : IDisposable { }

    public interface IBOLibrary : IDisposable
    {
        IContext Lock();
        object GetGlobalProjectData(ProjektSachgebiet sachgebiet, int nummer);
    }

    public static class ResourceConnection
    {
        public enum ConnectionType { enumConnectByWinAuthentification }

        /// <summary>Öffnet die Datenbank &lt;logic&gt;/&lt;nameDb&gt;.xml, null, wenn es sie nicht gibt.</summary>
        public static IBOLibrary ConnectToLibrary(ConnectionType type, string user, string password, DatabaseInformation database, OpenMode mode)
        {
            string datei = Path.Combine(database.Logic, database.NameDb + ".xml");
            return File.Exists(datei) ? new RConnect.Lohn.BOLibrary(XDocument.Load(datei).Root) : null;
        }
    }
}

namespace RConnect.Definitions.Lohn
{
    public interface ILohnGlobal : IDisposable
    {
        ILohnFirma GetLohnFirma(uint firmNr);
        void InitLohnFelder();
    }

    public interface ILohnFirma : IDisposable
    {
        uint GetFirmNr();
        string GetName();
        IPersonalListe GetPersonalListe();
    }

    public interface ILohnBetrieb : IDisposable
    {
        int GetInterneNr();
        string GetName();
    }

    public interface IPersonalListe
    {
        IPersonal GetAt(int index);
        IPersonal GetNext();
    }

    public interface IPersonal : IDisposable
    {
        uint Nummer { get; }
        uint LaufendeNummer { get; }
        string RvVersNr { get; }
        uint NummerAlt { get; }
        uint NummerNeu { get; }
        List<IPersonalVersion> GetVersionen(DateTime monat);
    }

    public interface IPersonalAbrechnung : IDisposable
    {
        double GetBetrag(string name);
        bool GetWertguthabenOst();
        bool GetWertguthabenWest();
        Dictionary<string, EUBPLohnart> GetEUBPLohnarten(ref List<string> errors, ref List<string> warnings);
    }

    public interface IPersonalVersion : IDisposable
    {
        int Version { get; }
        DateTime AbrechnungsMonat { get; }
        DateTime VerrechnungsMonat { get; }
        DateTime Abrechnungszeitpunkt { get; }
        int ErsterAbrechnungstag { get; }
        int LetzterAbrechnungstag { get; }
        bool Abgerechnet { get; }
        bool Vortrag { get; }
        bool IsNullAbgerechnet { get; }

        int GetLohnBewegungenCount(DateTime monat);
        ILohnBetrieb GetBetrieb();
        DataTable GetFehlzeiten(bool a, bool b);
        IPersonalAbrechnung GetAbrechnung();

        string GetBetriebsnummer();
        int GetPersonengruppe();
        string GetKrankenkasse(bool a, bool b);
        DateTime GetErsteintritt();
        DateTime GetEintritt();
        DateTime GetAustritt();
        string GetNachname();
        string GetGeburtsname();
        string GetVorname();
        string GetGeschlecht();
        string GetLaenderkennzeichen();
        string GetPLZ();
        string GetOrt();
        string GetStrasse(bool a);
        string GetEUVersNr();
        DateTime GetGeburtsdatum();
        string GetGeburtsort();
        string GetStaatsangehoerigkeit();
        DateTime GetTodesdatum();
        string GetRechtskreis();
        bool GetPVSachsen();
        string GetKontonummer();
        string GetBLZ();
        string GetIBAN();
        string GetBIC();
        string GetSteuerklasse();
        bool GetKirchensteuerpflicht();
        double GetKinderfreibetrag();
        double GetSteuerfreibetrag();
        string GetTaetigkeit();
        string GetTaetigkeitsschluessel();
        int GetBeitragsgruppeKV();
        int GetBeitragsgruppeRV(bool a);
        int GetBeitragsgruppeAV();
        int GetBeitragsgruppePV();
        bool GetGeringverdiener();
        bool GetMehrfachbeschaeftigung();
        bool GetMehrfachbezug();
        int GetStatuskennzeichen();
        string GetUmlagekasse();
        double GetBeitragKVPrivat();
        double GetBeitragPVPrivat();
        string GetVersorgungswerk();
        bool GetOefentlicherDienst();
        bool GetZVBau();
        string GetNameZusatzversorgung();
        bool GetBaulohn();
        double GetWoechentlicheArbeitszeit();
        bool GetGleitzone(bool a, bool b);
        bool GetBefreiungVersicherungspflicht109();
        bool GetVerzichtANAnteilRV();
        bool GetVerzichtRVFreiheit();
        bool GetVerzichtRVPflicht();
        bool GetWertguthaben();
        bool GetElterneigenschaft();
        bool GetKindergeld();
        bool GetVersorgungsbezug();
        bool GetRentenbezug();
        int GetKennzeichenATZ();
        bool GetATZAlt();
        bool GetATZNeu();
        DateTime GetATZBeginn();
        DateTime GetATZEnde();
        DateTime GetFreistellungsphaseBeginn();
        bool GetKnappschaft();
        string GetKnappschaftTaetigkeit();
        int GetKnappschaftBesonderheit();
        string GetKnappschaftAbkehrgrund();
        List<string> GetBGTraeger();
        List<string> GetBGMnr();
        List<string> GetBGUnternehmensNrs();
        List<string> GetGTS();
        List<string> GetBGGTS();
        List<int> GetGTSProzent();
        double GetHinzurechnungsbetragMonat();
        double GetResturlaubVorjahr();
        double GetUrlaubGenommen();
        double GetResturlaub();
        double GetUrlaubUnbezahlt();
    }
}
