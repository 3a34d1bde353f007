/*
 * Exposes one configuration subnode of the Place module as typed settings. Each property reads its
 * attribute through GetAttribute, with a default for when the attribute is absent, and writes it
 * back through SetAttribute. Zone definitions are stored as Guid strings and resolved again on
 * every read through KalendModule. The two akord definition setters and
 * IsReadOnlySynchronizacjaAktywna work together, so that synchronization can only be on while both
 * definitions resolve. Tools holds comparison helpers for feature values, and the extender
 * publishes the node's visibility and a proxy over it to the UI.
 */
using System;
using Soneta.Business;
using Soneta.Config;
using Soneta.Tools;
using Soneta.Kadry;
using Soneta.Place;
using Soneta.Kalend;

namespace Tellatro.Place.KosztyProjektow
    {
    public class Config : CfgNodeProxy
        {
        /// <summary>
        /// Name of the subnode under the Place module's configuration that holds every setting read
        /// by this class.
        /// </summary>
        public static readonly string KeyName = "Tellatro.Place.KosztyProjektow";
        /// <summary>
        /// Looks up the subnode with the flag set to true and wraps it, so each call returns a new
        /// proxy over the same stored node.
        /// </summary>
        public static Config Create(ISessionable session)
            {
            CfgNode node = PlaceModule.GetInstance(session).Config.Node.FindSubNode(KeyName, true);
            return new Config(node);
            }
        /// <summary>
        /// Looks up the subnode with the flag set to false, and reports disabled both when that
        /// lookup returns null and when it throws RowNotFoundException.
        /// </summary>
        public static bool Enabled(ISessionable session)
            {
            try
                {
                return PlaceModule.GetInstance(session).Config.Node.FindSubNode(KeyName, false) != null;
                }
            catch(RowNotFoundException)
                {
                return false;
                }
            }
        internal Config(CfgNode node) : base(node) { }
        public string NazwaCechy
            {
            get { return (string)GetAttribute("NazwaCechy", typeof(string), ""); }
            set { SetAttribute("NazwaCechy", value); }
            }
        public string WymiarWynagrodzenie
            {
            get { return (string)GetAttribute("WymiarWynagrodzenie", typeof(string), ""); }
            set { SetAttribute("WymiarWynagrodzenie", value); }
            }
        public string WymiarNarzuty
            {
            get { return (string)GetAttribute("WymiarNarzuty", typeof(string), ""); }
            set { SetAttribute("WymiarNarzuty", value); }
            }
        public TypCechy TypCechy
            {
            // Stored as an int; an absent attribute yields Tekst.
            get { return (TypCechy)(int)GetAttribute("TypCechy", typeof(int), (int)TypCechy.Tekst); }
            set { SetAttribute("TypCechy", (int)value); }
            }
        public ZapisywanieNieopisanych ZapisywanieNieopisanych
            {
            get { return (ZapisywanieNieopisanych)(int)GetAttribute("ZapisywanieNieopisanych", typeof(int), (int)ZapisywanieNieopisanych.NieUwzględniaj); }
            set { SetAttribute("ZapisywanieNieopisanych", (int)value); }
            }
        public string DomyślnySymbol
            {
            get { return (string)GetAttribute("DomyślnySymbol", typeof(string), ""); }
            // An empty string is stored as "<brak>", so this setter never writes an empty value,
            // but the getter still returns "" while the attribute is absent.
            set
                {
                if(value == "")
                    value = "<brak>";

                SetAttribute("DomyślnySymbol", value);
                }
            }
        /// <summary>
        /// With the default mode NieUwzględniaj, a fresh node keeps this field read-only until the
        /// mode is switched to DomyślnySymbol.
        /// </summary>
        public bool IsReadOnlyDomyślnySymbol()
            {
            return IsReadOnly() || (ZapisywanieNieopisanych != ZapisywanieNieopisanych.DomyślnySymbol);
            }
        public bool WgKalkulatorów
            {
            get { return (bool)GetAttribute("WgKalkulatorów", typeof(bool), true); }
            set { SetAttribute("WgKalkulatorów", value); }
            }
        public bool WorkerAktywny
            {
            get { return (bool)GetAttribute("WorkerAktywny", typeof(bool), false); }
            set { SetAttribute("WorkerAktywny", value); }
            }
        public bool SynchronizacjaAktywna
            {
            get { return (bool)GetAttribute("SynchronizacjaAktywna", typeof(bool), false); }
            set { SetAttribute("SynchronizacjaAktywna", value); }
            }
        /// <summary>
        /// The synchronization switch stays locked until both akord definitions resolve to existing
        /// zone definitions.
        /// </summary>
        public bool IsReadOnlySynchronizacjaAktywna()
            {
            return IsReadOnly() || AkordWliczany == null || AkordNiewliczany == null;
            }
        public DefinicjaStrefy DomyślnaDefinicja
            {
            get { return GetDefinicjaStrefy("DomyślnaDefinicja"); }
            // A null value is stored as "", which GetDefinicjaStrefy turns back into null.
            set { SetAttribute("DomyślnaDefinicja", value == null ? "" : value.Guid.ToString()); }
            }
        /// <summary>
        /// Offers zone definitions that are not blocked and are of type Godzin, the same filter
        /// used for AkordWliczany.
        /// </summary>
        public object GetListDomyślnaDefinicja()
            {
            View view = KalendModule.GetInstance(this).DefinicjeStref.CreateView();
            view.Condition &= new FieldCondition.NotEqual("Blokada", true);
            view.Condition &= new FieldCondition.Equal("Typ", TypStrefy.Godzin);
            return view;
            }
        public DefinicjaStrefy AkordWliczany
            {
            get { return GetDefinicjaStrefy("AkordWliczany"); }
            set
                {
                SetAttribute("AkordWliczany", value == null ? "" : value.Guid.ToString());
                // Both definitions are read back through GetDefinicjaStrefy, so a Guid that no
                // longer resolves also counts as missing, and synchronization is switched off by
                // writing the attribute directly.
                if(AkordWliczany == null || AkordNiewliczany == null)
                    SetAttribute("SynchronizacjaAktywna", false);
                }
            }
        public object GetListAkordWliczany()
            {
            View view = KalendModule.GetInstance(this).DefinicjeStref.CreateView();
            view.Condition &= new FieldCondition.NotEqual("Blokada", true);
            view.Condition &= new FieldCondition.Equal("Typ", TypStrefy.Godzin);
            return view;
            }
        public DefinicjaStrefy AkordNiewliczany
            {
            get { return GetDefinicjaStrefy("AkordNiewliczany"); }
            set
                {
                SetAttribute("AkordNiewliczany", value == null ? "" : value.Guid.ToString());
                if(AkordWliczany == null || AkordNiewliczany == null)
                    SetAttribute("SynchronizacjaAktywna", false);
                }
            }
        /// <summary>
        /// Unlike the other two pickers, this one lists definitions of type Czas.
        /// </summary>
        public object GetListAkordNiewliczany()
            {
            View view = KalendModule.GetInstance(this).DefinicjeStref.CreateView();
            view.Condition &= new FieldCondition.NotEqual("Blokada", true);
            view.Condition &= new FieldCondition.Equal("Typ", TypStrefy.Czas);
            return view;
            }
        /// <summary>
        /// Returns null for an empty attribute, and swallows any exception from a malformed Guid or
        /// a failed lookup, also returning null, so callers only ever have to test for null.
        /// </summary>
        DefinicjaStrefy GetDefinicjaStrefy(string attributeName)
            {
            try
                {
                string s = (string)GetAttribute(attributeName, typeof(string), "");
                if(s != "")
                    {
                    Guid g = new Guid(s);
                    return KalendModule.GetInstance(Node).DefinicjeStref[g];
                    }
                }
            catch
                {
                }

            return null;
            }

        public bool TylkoDoWypłaty
            {
            get { return (bool)GetAttribute("TylkoDoWypłaty", typeof(bool), true); }
            set { SetAttribute("TylkoDoWypłaty", value); }
            }
        }
    static class Tools
        {
        /// <summary>
        /// Treats null and "" as an empty project value, while a string of spaces or any non-string
        /// object counts as filled.
        /// </summary>
        internal static bool EmptyPrj(object obj)
            {
            if(obj == null)
                return true;
            else if(obj is string && (string)obj == "")
                return true;
            return false;
            }
        /// <summary>
        /// Null equals only null, strings compare ignoring case so "ABC" equals "abc", and other
        /// values use Equals.
        /// </summary>
        internal static bool EqualPrj(object a, object b)
            {
            if(a == null)
                return b == null;
            else if(b == null)
                return false;
            else if(a is string)
                return String.Compare((string)a, (string)b, true) == 0;
            else
                return a.Equals(b);
            }
        /// <summary>
        /// Finds the feature definition by the database table name registered in the session for
        /// row type T, together with the feature name.
        /// </summary>
        public static FeatureDefinition GetFeatureDefinition<T>(Session session, string featureName) where T : Row
            {
            Soneta.Business.Db.FeatureDefs defs = Soneta.Business.Db.StaticsBusinessModule.GetBusiness(session).FeatureDefs;
            Table table = session.Tables[typeof(T)];

            return defs.ByName[table.TableName, featureName];
            }
        }
    /// <summary>
    /// Session is injected by context, and both properties delegate to Config on each read.
    /// </summary>
    class KosztyProjektowExtender
        {
        [Context]
        public Session Session { get; set; }
        public bool IsVisible
            {
            get
                {
                return Config.Enabled(Session);
                }
            }
        public object KosztyProjektow
            {
            get
                {
                return Config.Create(Session);
                }
            }
        }
    }
