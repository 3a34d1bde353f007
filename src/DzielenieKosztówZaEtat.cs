/*
 * Splits the amounts of a payroll's elements among projects and adds them into a caller-supplied
 * dictionary keyed by K. For each element, GetKoszty reads the upper-cased 'Podział kosztów' text,
 * taken either from the element or from its definition, and dispatches to one of the PodziałWg
 * methods. Each of these resolves a project of type T from the feature named nazwaCechy, either as
 * a single project or as a map of project weights, and hands the result to the Dodaj overloads.
 * getKwota supplies the amount to split, and getKlucz turns an element plus a project into the
 * output key. Problems are written to the shared log as warnings instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Soneta.Business;
using Soneta.Types;
using Soneta.Place;
using Soneta.Kalend;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Tools;

namespace Tellatro.Place.KosztyProjektow
{
    /// <summary>
    /// T is the project value read from the feature and K is the output key. An instance keeps a
    /// set of dictionary elements it has already warned about, so reusing one instance across
    /// payrolls suppresses repeated warnings for the same cost centre.
    /// </summary>
    public class DzielenieKosztówZaEtat<T, K>
    {
        readonly Log log;
        private readonly string nazwaCechy;
        /// <summary>
        /// Supplies the amount of an element that is split, whether it goes to one project, is
        /// spread by weights, or is passed to a cost divider.
        /// </summary>
        private readonly GetKwotaDelegate getKwota;
        /// <summary>
        /// Maps an element and a project to the output key. Returning equal keys for different
        /// projects merges their amounts in Dodaj.
        /// </summary>
        private readonly GetKluczDelegate getKlucz;

        public delegate K GetKluczDelegate(WypElement e, T projekt);
        public delegate decimal GetKwotaDelegate(WypElement e);

        /// <summary>
        /// When dzielPuste is true, IsEmptyProject always returns false. Elements with no project
        /// value are then booked under whatever key getKlucz returns for the empty value, instead
        /// of being skipped with a warning.
        /// </summary>
        public DzielenieKosztówZaEtat(Log log, string nazwaCechy, bool dzielPuste, GetKluczDelegate getKlucz, GetKwotaDelegate getKwota)
        {
            this.log = log;
            this.nazwaCechy = nazwaCechy;
            this.dzielPuste = dzielPuste;
            this.getKlucz = getKlucz;
            this.getKwota = getKwota;
        }
        /// <summary>
        /// Defaults dzielPuste to false, so elements without a project are skipped and logged.
        /// </summary>
        public DzielenieKosztówZaEtat(Log log, string nazwaCechy, GetKluczDelegate getKlucz, GetKwotaDelegate getKwota)
            : this(log, nazwaCechy, false, getKlucz, getKwota) { }

        const string PodziałKosztów = @"Podział kosztów";
        private readonly bool dzielPuste = false;


        /// <summary>
        /// Dictionary elements already reported as lacking the project feature. The set lives as
        /// long as the instance, so GetProjectFromDct logs each of them only once.
        /// </summary>
        Set<IElementSlownika> elementSlownikaBezProjektu = new Set<IElementSlownika>();

        /// <summary>
        /// Empty means default(T) for value types (for example 0 for an int), "" for strings and
        /// null for other references. The string case is tested before the null case.
        /// </summary>
        private bool IsEmptyProject(T value)
        {
            if (dzielPuste) return false;
            if (typeof(T).IsValueType) return value.Equals(default(T));
            else if (typeof(T) == typeof(string)) return value.Equals("");
            else return value == null;
        }

        /// <summary>
        /// Reads the feature as of Date.MaxValue; this is used where no element date is passed in:
        /// the element itself, time zones and contract zones.
        /// </summary>
        private T GetProject(IRow row)
        {
            return GetProject(row, Date.MaxValue);
        }
        private T GetProject(IRow row, Date data)
        {
            var feature = row.Features[nazwaCechy];
            // History features are indexed by date, so the value valid at data is taken; plain
            // features are cast as they are.
            var result = (T)(feature as HistoryFeature != null ? ((HistoryFeature)feature)[data] : feature);
            if (typeof(T) != typeof(string)) return result;
            string str = (string)(object)result;
            // Upper-casing string projects makes "abc" and "ABC" the same dictionary key.
            if (str != "") str = str.ToUpper();
            return (T)(object)str;
        }

        static string GetPodziałKosztów(WypElement element, bool wgElementów)
        {
            Row row;
            if (!wgElementów)
                row = element.Definicja;
            else
                row = element;
            // Upper-cased so that the switch in GetKoszty matches however the text was typed.
            // wgElementów selects the element's own feature over its definition's feature.
            return row.Features.GetString(PodziałKosztów).ToUpper();
        }
        public void DodajKoszty(Dictionary<K, decimal> razem_koszty, System.Collections.ICollection wypłaty)
        {
            // Every payroll adds into the same totals, so razem_koszty ends up holding the sum
            // over all of them.
            foreach (Wyplata wypłata in wypłaty)
                DodajKoszty(razem_koszty, wypłata);
        }
        public void DodajKoszty(Dictionary<K, decimal> razem_koszty, Wyplata wypłata)
        {
            foreach (var koszt in GetKoszty(wypłata))
            {
                decimal kwota;
                // Merges rather than overwrites: if key X already holds 100 and this payroll adds
                // 50 for X, the result is 150.
                if (!razem_koszty.TryGetValue(koszt.Key, out kwota))
                    razem_koszty.Add(koszt.Key, koszt.Value);
                else
                    razem_koszty[koszt.Key] = kwota + koszt.Value;
            }
        }

        public IEnumerable<KeyValuePair<K, decimal>> GetKoszty(Wyplata wypłata)
        {
            // If a 'Podział kosztów' feature is defined on WypElement, each element's own feature
            // decides its split; otherwise its definition's feature decides.
            bool użycieWgElementów = Tools.GetFeatureDefinition<WypElement>(wypłata.Session, PodziałKosztów) != null;

            Dictionary<K, decimal> koszty_podzielone = new Dictionary<K, decimal>();
            // Definitions already warned about in this call, so a definition with many elements
            // logs only once per payroll.
            Set<DefinicjaElementu> pominięteDef = new Set<DefinicjaElementu>();

            // Read once per payroll and passed to the work and plan splits to choose calculated
            // calendars over entered work days.
            bool wgKalkulatorów = Config.Create(wypłata).WgKalkulatorów;
            foreach (WypElement e in wypłata.Elementy)
            {
                string podz = GetPodziałKosztów(e, użycieWgElementów);
                switch (podz)
                {
                    case @"WG DEFINICJI":
                        PodziałWgDefinicji(koszty_podzielone, e);
                        break;
                    case @"WG ŹRÓDŁA":
                        PodziałWgŹródła(koszty_podzielone, e);
                        break;
                    case @"WG PRACY":
                        PodziałWgPracy(koszty_podzielone, e, wgKalkulatorów);
                        break;
                    case @"WG PLANU":
                        PodziałWgPlanu(koszty_podzielone, e, wgKalkulatorów);
                        break;
                    case @"WG PODZIELNIKA":
                        string podzielnik = e.Definicja.Features.GetString(@"Nazwa podzielnika");
                        // A divider split needs the divider name on the definition. Without it the
                        // element is skipped and a warning is logged once per definition.
                        if (podzielnik != "")
                            PodziałWgPodzielnika(koszty_podzielone, e, podzielnik);
                        else
                            if (!pominięteDef.Contains(e.Definicja))
                        {
                            pominięteDef.Add(e.Definicja);
                            log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: Definicja elementu wynagrodzenia '{0}' związana z sposobem księgowania '{1}' nie ma zdefiniowanej wartości cechy 'Nazwa podzielnika'. Ustaw poprawną wartość cechy 'Nazwa podzielnika' w tej definicji.", e.Definicja, podz));
                        }
                        break;
                    case @"WG REALIZACJI":
                        PodziałWgRealizacji(koszty_podzielone, e);
                        break;
                    // Elements marked as not subject to splitting are ignored without a warning.
                    case @"NIE PODLEGA":
                        break;
                    default:
                        // Any other text is skipped, with a warning logged once per definition.
                        if (!pominięteDef.Contains(e.Definicja))
                        {
                            pominięteDef.Add(e.Definicja);
                            log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: Definicja elementu wynagrodzenia '{0}' została związana z nieobsługianym sposobem księgowania '{1}'. Ustaw poprawną wartość cechy 'Podział kosztów' w tej definicji.", e.Definicja, podz));
                        }
                        break;
                }
            }
            // Holds only this payroll's amounts; DodajKoszty folds them into running totals.
            return koszty_podzielone;
        }

        private void PodziałWgDefinicji(Dictionary<K, decimal> koszty_podzielone, WypElement element)
        {
            // The project is read from the definition as of the end of the element's period, so a
            // history feature uses the value valid on that date.
            var proj = GetProject(element.Definicja, element.Okres.To);
            if (IsEmptyProject(proj))
                log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, dla definicji {1} elementu '{2}/{3}' nie ustawiono cechy '{4}'.", element.Pracownik, element.Definicja, element, element.Okres, nazwaCechy));
            else
                Dodaj(koszty_podzielone, proj, element);
        }
        private void PodziałWgŹródła(Dictionary<K, decimal> koszty_podzielone, WypElement element)
        {
            T proj;
            if (element.BazaZrodla == null)
            {
                // Without a source, the project is read from the element itself at Date.MaxValue.
                proj = GetProject(element);
                if (IsEmptyProject(proj))
                {
                    log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, dla niezwiązanego ze źródłem elementu '{1}/{2}' nie ustawiono cechy '{3}'.", element.Pracownik, element, element.Okres, nazwaCechy));
                    return;
                }
            }
            else
            {
                var src = (IRow)element.BazaZrodla;

                // A history row is replaced by its parent, so the feature is read from the owning
                // record.
                if (src is IHistory) src = ((IHistory)src).Parent;

                proj = GetProject(src, element.Okres.To);

                if (IsEmptyProject(proj))
                {
                    log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, dla źródla '{1}' elementu '{2}/{3}' nie ustawiono cechy '{4}'.", element.Pracownik, element.BazaZrodla, element, element.Okres, nazwaCechy));
                    return;
                }
            }
            Dodaj(koszty_podzielone, proj, element);
        }

        private void PodziałWgPodzielnika(Dictionary<K, decimal> koszty_podzielone, WypElement element, string nazwaPodzielnika)
        {
            PodzielnikKosztow podzielnik = element.Wyplata.PodzielnikKosztow(nazwaPodzielnika);
            if (podzielnik == null)
            {
                log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, dla źródla '{1}' elementu '{2}/{3}' nie znaleziono podzielnika kosztów '{4}'.", element.Pracownik, element.BazaZrodla, element, element.Okres, nazwaPodzielnika));
            }
            else
            {
                // The element's amount is split by the divider as of the period end. Shares whose
                // cost centre has no project are dropped and booked nowhere.
                foreach (var koszt in podzielnik.Podziel(element.Okres.To, getKwota(element), 2))
                {
                    T proj;
                    if (!IsEmptyProject(proj = GetProjectFromDct(koszt.ElementPodzialowy, element.Okres.To)))
                        Dodaj(koszty_podzielone, proj, element, koszt.Wartosc);
                }
            }
        }

        T GetProjectFromDct(IElementSlownika element, Date data)
        {
            T projekt;
            // When the divider's elements are themselves of type T, they are the project;
            // otherwise the project feature is read from them.
            if (element is T)
                projekt = (T)element;
            else
            {
                projekt = GetProject(element, data);
                // Warns once per dictionary element for the instance's whole lifetime, not once
                // per payroll.
                if (IsEmptyProject(projekt) && !elementSlownikaBezProjektu.Contains(element))
                {
                    elementSlownikaBezProjektu.Add(element);
                    log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: Dla centrum kosztów '{0}' nie ustawiono wartości cechy '{1}'. Ustaw poprawną wartość cechy '{1}' w tym centrum kosztów.", element, nazwaCechy));
                }
            }
            return projekt;
        }

        void Dodaj(Dictionary<K, decimal> koszty_podzielone, T projekt, WypElement element)
        {
            // Assigns the element's whole amount to one project.
            Dodaj(koszty_podzielone, projekt, element, getKwota(element));
        }
        private void PodziałWgPracy(Dictionary<K, decimal> koszty_podzielone, WypElement element, bool wgKalkulatorów)
        {
            // Hours per project, which later serve as weights for the element's amount.
            Dictionary<T, decimal> ilość_czasu = new Dictionary<T, decimal>();

            // The calculated work calendar is used when configured; otherwise entered work days
            // and work summaries are used.
            if (wgKalkulatorów)
            {
                foreach (Dzien dzień in element.Pracownik.Czasy.KalkPracy[element.Okres])
                    foreach (Dzien.Strefa strefa in dzień)
                        if (!DodajStrefę(ilość_czasu, strefa))
                            log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, w kalendarzu czasu pracy dnia {1} w strefie {2} nie wprowadzono wartości cechy '{3}'.", element.Pracownik, dzień.Data, strefa.Definicja.Nazwa, nazwaCechy));
            }
            else
            {
                // okres starts as the element's period. Each covered day or summary period is
                // removed from it, leaving the dates with no entered work time.
                Periods okres = Periods.New(element.Okres);
                foreach (DzienPracy d in element.Pracownik.DniPracy[element.Okres])
                {
                    okres -= d.Data;
                    foreach (IStrefa strefa in d.Strefy)
                        if (!DodajStrefę(ilość_czasu, strefa))
                            log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, w kalendarzu czasu pracy dnia {1} w strefie {2} nie wprowadzono wartości cechy '{3}'.", element.Pracownik, d.Data, strefa.Definicja.Nazwa, nazwaCechy));
                }

                foreach (ZestawieniePracy z in element.Pracownik.Zestawienia[element.Okres])
                {
                    okres -= z.Okres;
                    foreach (IStrefa strefa in z.Strefy)
                        if (!DodajStrefę(ilość_czasu, strefa))
                            log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, w kalendarzu czasu pracy w zestawieniu za okres {1} w strefie {2} nie wprowadzono wartości cechy '{3}'.", element.Pracownik, z.Okres, strefa.Definicja.Nazwa, nazwaCechy));
                }
                // Uncovered calendar days that still have nonzero time are only reported. Their
                // hours are missing from the weights and are not added.
                foreach (Dzien d in element.Pracownik.Czasy.KalkPracy[okres.Outer])
                    if (okres.Contains(d.Data)
                    && d.Czas != Time.Zero)
                        log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, w kalendarzu czasu pracy nie dodano dnia {1}.", element.Pracownik, d.Data));
            }
            // If no project has any hours, the element's amount is not booked at all.
            if (ilość_czasu.Count == 0) return;
            Dodaj(koszty_podzielone, ilość_czasu, element, getKwota(element));
        }
        /// <summary>
        /// Mirrors PodziałWgPracy but uses plan calendars and plan days, with no pass over
        /// summaries.
        /// </summary>
        private void PodziałWgPlanu(Dictionary<K, decimal> koszty_podzielone, WypElement element, bool wgKalkulatorów)
        {
            Dictionary<T, decimal> ilość_czasu = new Dictionary<T, decimal>();
            if (wgKalkulatorów)
            {
                foreach (Dzien d in element.Pracownik.Czasy.KalkPlanu[element.Okres])
                    foreach (Dzien.Strefa strefa in d)
                        if (!DodajStrefę(ilość_czasu, strefa))
                            log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, w kalendarzu planu pracy dnia {1} w strefie {2} nie wprowadzono wartości cechy '{3}'.", element.Pracownik, d.Data, strefa.Definicja.Nazwa, nazwaCechy));
            }
            else
            {
                Periods okres = Periods.New(element.Okres);
                foreach (DzienPlanu d in element.Pracownik.DniPlanu[element.Okres])
                {
                    okres -= d.Data;
                    foreach (IStrefa strefa in d.Strefy)
                        if (!DodajStrefę(ilość_czasu, strefa))
                            log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, w kalendarzu planu pracy dnia {1} w strefie {2} nie wprowadzono wartości cechy '{3}'.", element.Pracownik, d.Data, strefa.Definicja.Nazwa, nazwaCechy));
                }
                // Reports plan-calendar days with nonzero time that no entered plan day covered.
                foreach (Dzien d in element.Pracownik.Czasy.KalkPlanu[okres.Outer])
                    if (okres.Contains(d.Data)
                    && d.Czas != Time.Zero)
                        log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0}, w kalendarzu planu pracy nie dodano dnia {1}.", element.Pracownik, d.Data));
            }
            if (ilość_czasu.Count == 0) return;
            Dodaj(koszty_podzielone, ilość_czasu, element, getKwota(element));
        }
        static IRow GetBazowa(IStrefa strefa)
        {
            // Zones from the calculated calendar are mapped to their Bazowa row when one exists,
            // so the feature is read from the underlying record. Other zones are treated as rows
            // themselves.
            return (IRow)(((strefa as Dzien.Strefa)?.Bazowa) ?? strefa);
        }
        bool DodajStrefę(Dictionary<T, decimal> podzielnik, IStrefa strefa)
        {
            // Only zones whose definition has the 'Podział kosztów' flag count. Other zones return
            // true and add nothing, so they neither add weight nor trigger a warning.
            if (strefa.Definicja.Features.GetBool(PodziałKosztów))
            {
                T proj = GetProject(GetBazowa(strefa));
                // Returning false tells the caller to log the missing project; the zone's hours
                // are not added.
                if (IsEmptyProject(proj)) return false;
                decimal czas = (decimal)strefa.Czas.TotalHours;

                // Hours from NieLiczyDoSkładnikówPlus zones are subtracted. For example, 8h in
                // project A plus a 2h zone of this type in A gives A a weight of 6.
                if (strefa.Definicja.Typ == TypStrefy.NieLiczyDoSkładnikówPlus)
                    czas *= -1;

                decimal old;
                if (!podzielnik.TryGetValue(proj, out old))
                    podzielnik.Add(proj, czas);
                else
                    podzielnik[proj] = old + czas;
            }
            return true;
        }

        private void PodziałWgRealizacji(Dictionary<K, decimal> koszty_podzielone, WypElement element)
        {
            // Only contract payrolls have an Umowa; any other payroll is skipped with a warning.
            Umowa umowa = (element.Wyplata as WyplataUmowa)?.Umowa;
            if (umowa == null)
            {
                log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0} podział wg realizacji dla elementu {1} niepowiązanego z umową.", element.Pracownik, element));
                return;
            }

            Dictionary<T, decimal> wartości = new Dictionary<T, decimal>();

            foreach (ZestawienieUmowy z in umowa.Zestawienia.GetIntersectedRows(element.Okres))
            {
                // A statement reaching outside the element's period stops the whole element.
                // Values already gathered are discarded, so nothing is booked for the element.
                if (!element.Okres.Contains(z.Okres))
                {
                    log.WriteLine(CoreTools.TranslateFormat(@"OSTRZEŻENIE: {0} podział wg realizacji dla elementu {1} wg niezgodnego okresu dla zestawienia {2}.", element.Pracownik, element, z.Okres));
                    return;
                }

                foreach (var strefa in z.Strefy)
                {
                    T proj = GetProject(strefa);
                    Currency c = strefa.Wartosc;
                    // Values not in PLN are converted through the employee's exchange table at the
                    // element date, so all weights share one currency.
                    decimal val = c.Symbol == @"PLN" ? c.Value : element.Pracownik.GetTabelaKursowa(element.Data).Przelicz(c, element.Data).Value;

                    // Zones with an empty project are skipped without a warning here, unlike in
                    // the work and plan splits.
                    if (!IsEmptyProject(proj))
                    {
                        decimal old;
                        if (!wartości.TryGetValue(proj, out old))
                            wartości.Add(proj, val);
                        else
                            wartości[proj] = old + val;
                    }                        
                }

            }

            Dodaj(koszty_podzielone, wartości, element, getKwota(element));
        }

        void Dodaj(Dictionary<K, decimal> koszty_podzielone, Dictionary<T, decimal> podzielnik, WypElement element, decimal koszt)
        {
            decimal[] wartości = new decimal[podzielnik.Count];
            int i = 0;
            // Dictionary Keys and Values enumerate in the same order, so the i-th amount returned
            // by Divide belongs to the i-th key in the loop below.
            foreach (decimal v in podzielnik.Values)
                wartości[i++] = v;
            wartości = Soneta.Core.Tools.Divide(koszt, wartości);
            i = 0;
            foreach (T p in podzielnik.Keys)
                Dodaj(koszty_podzielone, p, element, wartości[i++]);
        }
        void Dodaj(Dictionary<K, decimal> koszty_podzielone, T projekt, WypElement element, decimal koszty)
        {
            // Different projects may map to the same key, and their amounts are then summed.
            K klucz = getKlucz(element, projekt);
            decimal kwota;
            if (!koszty_podzielone.TryGetValue(klucz, out kwota))
                koszty_podzielone.Add(klucz, koszty);
            else
                koszty_podzielone[klucz] = kwota + koszty;
        }
    }
}
