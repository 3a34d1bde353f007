/*
 * Checks how the payments of a payroll list are split into analytic entries by project. The
 * constructor adds text "Projekt" features on several tables and a history "Projekt" with "Podział
 * kosztów" and "Nazwa podzielnika" on element definitions. It also adds a boolean "Podział
 * kosztów" on zones and three zones, of which only praca and nieliczona are flagged for splitting.
 * Last come one employee, a November list, its record and one payment. Podziel runs the split
 * directly, with "W" naming wages and "N" naming charges, and returns the sums with the captured
 * log. Opis reads the entries the worker wrote to the record.
 */
using Soneta.Business;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Ksiega;
using Soneta.Place;
using Soneta.Types;
using Soneta.Zadania;
using Tellatro.Place.KosztyProjektow;
using Xunit;

namespace KosztyProjektow.Tests
{
  public class OpisAnalitycznyTests
  {
    readonly Baza b = new Baza();
    readonly DefinicjaStrefy praca, nieliczona, bezPodziału;
    readonly Pracownik pracownik;
    readonly ListaPlac lista;
    readonly ListaPlacEwidencja ewidencja;
    readonly Wyplata wypłata;
    static readonly FromTo listopad = new FromTo(new Date(2026, 11, 1), new Date(2026, 11, 30));

    public OpisAnalitycznyTests()
    {
      foreach (var tabela in new[] { typeof(StrefaPracy), typeof(StrefaKalendarza), typeof(WypElement), typeof(Pracownik), typeof(Akord), typeof(CentrumKosztow) })
        Soneta.Business.Db.StaticsBusinessModule.GetBusiness(b.Session).FeatureDefs.Add(new FeatureDefinition(b.Session.Tables[tabela].TableName, "Projekt", typeof(string)));
      // Passing true makes Projekt on definitions a history feature, which Definicja fills from
      // Date.MinValue.
      b.Cecha<DefinicjaElementu>("Projekt", typeof(string), true);
      b.Cecha<DefinicjaElementu>("Podział kosztów", typeof(string));
      b.Cecha<DefinicjaElementu>("Nazwa podzielnika", typeof(string));
      b.Cecha<DefinicjaStrefy>("Podział kosztów", typeof(bool));
      praca = b.Strefa("Praca", TypStrefy.Pracy);
      nieliczona = b.Strefa("Nieliczona", TypStrefy.NieLiczyDoSkładnikówPlus);
      bezPodziału = b.Strefa("Przerwa", TypStrefy.Pracy);
      praca.Features["Podział kosztów"] = true;
      nieliczona.Features["Podział kosztów"] = true;
      b.Inicjacja();
      pracownik = b.Dodaj(new Pracownik { Kod = "P1" });
      lista = b.Dodaj(new ListaPlac { Okres = listopad });
      ewidencja = b.Dodaj(new ListaPlacEwidencja { Dokument = lista, Opis = "LP 11" });
      wypłata = b.Dodaj(new Wyplata { ListaPlac = lista, Pracownik = pracownik });
    }

    /// <summary>
    /// The "Podział kosztów" value also serves as the definition's name. The tests show it matched
    /// ignoring case, as with "wg definicji" and "Wg Definicji".
    /// </summary>
    DefinicjaElementu Definicja(string podział, string projekt = null)
    {
      var d = b.Dodaj(new DefinicjaElementu { Nazwa = podział, DoWyplaty = true });
      d.Features["Podział kosztów"] = podział;
      if (projekt != null)
        ((HistoryFeature)d.Features["Projekt"])[Date.MinValue] = projekt;
      return d;
    }

    WypElement Element(DefinicjaElementu definicja, decimal wartość, decimal narzuty = 0, Wyplata w = null)
    {
      // Every element covers all of November and is dated its last day, which is the date the
      // entries carry.
      var e = b.Dodaj(new WypElement { Wyplata = w ?? wypłata, Definicja = definicja, Okres = listopad, Data = listopad.To, Wartosc = wartość });
      e.Podatki.Narzuty = narzuty;
      return e;
    }

    static Date Dn(int dzień) => new Date(2026, 11, dzień);

    void DzieńPracy(int dzień, DefinicjaStrefy definicja, int godziny, string projekt)
    {
      // The employee's existing work day for the date is reused, so several zones can share one
      // day.
      var d = pracownik.DniPracy[Dn(dzień)] ?? b.Dodaj(new DzienPracy(pracownik, Dn(dzień)));
      var s = b.Dodaj(new StrefaPracy(d) { Definicja = definicja });
      s.Praca.Czas = new Time(godziny, 0);
      s.Features["Projekt"] = projekt;
    }

    StrefaKalendarza Strefa(Row nadrzędny, DefinicjaStrefy definicja, int godziny, string projekt)
    {
      var s = b.Dodaj(new StrefaKalendarza { Nadrzedny = nadrzędny, Definicja = definicja, Czas = new Time(godziny, 0) });
      s.Features["Projekt"] = projekt;
      return s;
    }

    /// <summary>The split of the list's payments as "project/dimension amount" sorted, and the log.</summary>
    (string wynik, string log) Podziel()
    {
      Dictionary<MyTuple<string, string>, decimal> wynik = null;
      var log = Baza.Log(() => wynik = new OpisAnalitycznyListyPłac<string>(lista.Wyplaty, new Log()).PodzielKoszty("Projekt", "W", "N"));
      // The lines are sorted, so the comparisons do not depend on dictionary order, and the
      // project names come out upper-cased from the split.
      return (string.Join("; ", wynik.Select(k => $"{k.Key.Value1}/{k.Key.Value2} {k.Value:0.00}").Order()), log);
    }

    string[] Opis() => ewidencja.OpisAnalityczny.Select(e => $"{e.Data} {e.Opis} {e.Symbol} {e.Wymiar} {e.Kwota:0.00}").ToArray();

    [Fact]
    public void Dodaj_opis_analityczny_dzieli_koszty_list_płac_wg_projektów()
    {
      // Two payments share the prj-a definition, so wages 1000+2000 and charges 200+400 merge into
      // PRJ-A entries of 3000 and 600. The ŹRÓDŁA element takes Prj-B from its own feature, and
      // dimension names are those Inicjacja stored.
      var wg_definicji = Definicja("WG DEFINICJI", "prj-a");
      Element(wg_definicji, 1000m, 200m);
      Element(Definicja("WG ŹRÓDŁA"), 500m, 100m).Features["Projekt"] = "Prj-B";
      var p2 = b.Dodaj(new Pracownik { Kod = "P2" });
      Element(wg_definicji, 2000m, 400m, b.Dodaj(new Wyplata { ListaPlac = lista, Pracownik = p2 }));
      Assert.True(OpisAnalitycznyListPłacWorker.IsVisibleDodajOpisAnalityczny(ewidencja));
      Assert.True(OpisAnalitycznyListPłacWorker.IsEnabledDodajOpisAnalityczny(ewidencja));

      new OpisAnalitycznyListPłacWorker { Ewidencja = ewidencja }.DodajOpisAnalityczny();

      Assert.Equal(new[] {
        "2026-11-30 LP 11 PRJ-A Narzuty(ZUS) 600.00",
        "2026-11-30 LP 11 PRJ-A Wynagrodzenie (Brutto) 3000.00",
        "2026-11-30 LP 11 PRJ-B Narzuty(ZUS) 100.00",
        "2026-11-30 LP 11 PRJ-B Wynagrodzenie (Brutto) 500.00" }, Opis());
      // Once the entries exist, the action is no longer enabled for this record.
      Assert.False(OpisAnalitycznyListPłacWorker.IsEnabledDodajOpisAnalityczny(ewidencja));
    }

    [Fact]
    public void Wg_definicji_projekt_z_historii_na_koniec_okresu_elementu()
    {
      // The history switches to "nowy" on 2026-12-01, after the element's period ends on
      // 2026-11-30, so "stary" is used. The second definition has no project and is only logged,
      // with the employee, the definition and the element's period.
      var definicja = Definicja("wg definicji", "stary");
      ((HistoryFeature)definicja.Features["Projekt"])[Dn(30).AddDays(1)] = "nowy";
      Element(definicja, 100m);
      Element(Definicja("Wg Definicji"), 50m);

      var (wynik, log) = Podziel();

      Assert.Equal("STARY/N 0.00; STARY/W 100.00", wynik);
      Assert.Contains("P1, dla definicji Wg Definicji elementu 'Wg Definicji/2026-11-01..2026-11-30' nie ustawiono cechy 'Projekt'", log);
    }

    [Fact]
    public void Wg_źródła_projekt_elementu_jego_źródła_albo_rodzica_historii()
    {
      var definicja = Definicja("WG ŹRÓDŁA");
      // The project comes from the element itself, from its Akord source, or, for a PracHistoria
      // source, from the employee. A source without a project and an element with neither a value
      // nor a source are left out and logged.
      Element(definicja, 100m).Features["Projekt"] = "e";
      var akord = b.Dodaj(new Akord { Pracownik = pracownik, Nazwa = "Akord" });
      akord.Features["Projekt"] = "z";
      Element(definicja, 200m).BazaZrodla = akord;
      pracownik.Features["Projekt"] = "h";
      Element(definicja, 300m).BazaZrodla = b.Dodaj(new PracHistoria { Pracownik = pracownik });
      Element(definicja, 400m).BazaZrodla = b.Dodaj(new Akord { Pracownik = pracownik, Nazwa = "Bez projektu" });
      Element(definicja, 500m);

      var (wynik, log) = Podziel();

      Assert.Equal("E/N 0.00; E/W 100.00; H/N 0.00; H/W 300.00; Z/N 0.00; Z/W 200.00", wynik);
      Assert.Contains("dla źródla 'Bez projektu' elementu", log);
      Assert.Contains("dla niezwiązanego ze źródłem elementu", log);
    }

    [Fact]
    public void Wg_pracy_w_proporcji_do_godzin_stref_z_kalkulatorami_i_bez()
    {
      // Only the flagged zones that carry a project share the 1200. The unflagged Przerwa zone and
      // the unlabelled day 4 add nothing to the base.
      Element(Definicja("WG PRACY"), 1200m);
      DzieńPracy(2, praca, 6, "a");
      DzieńPracy(2, nieliczona, 2, "a");
      DzieńPracy(2, bezPodziału, 4, "");
      DzieńPracy(3, praca, 8, "b");
      DzieńPracy(4, praca, 4, "");
      var zestawienie = b.Dodaj(new ZestawieniePracy { Pracownik = pracownik, Okres = new FromTo(Dn(10), Dn(12)) });
      Strefa(zestawienie, praca, 4, "c");
      Strefa(b.Dodaj(new DzienPlanu { Pracownik = pracownik, Data = Dn(20) }), praca, 8, "");

      // With calculators the expected sums put a and b at 1:2 (400/800). Without them, the
      // ZestawieniePracy's c joins, and a, b and c split 1:2:1 (300/600/300). Day 20 has only a
      // plan day, so it is logged by its zone with calculators and as a missing work day without
      // them.
      var (wynik, log) = Podziel();
      Assert.Equal("A/N 0.00; A/W 400.00; B/N 0.00; B/W 800.00", wynik);
      Assert.Contains("P1, w kalendarzu czasu pracy dnia 2026-11-04 w strefie Praca nie wprowadzono wartości cechy 'Projekt'.", log);
      Assert.Contains("dnia 2026-11-20 w strefie Praca", log);
      Assert.DoesNotContain("Przerwa", log);

      b.Config.WgKalkulatorów = false;
      (wynik, log) = Podziel();
      Assert.Equal("A/N 0.00; A/W 300.00; B/N 0.00; B/W 600.00; C/N 0.00; C/W 300.00", wynik);
      Assert.Contains("dnia 2026-11-04 w strefie Praca nie wprowadzono", log);
      Assert.Contains("P1, w kalendarzu czasu pracy nie dodano dnia 2026-11-20.", log);
    }

    [Fact]
    public void Wg_planu_w_proporcji_do_godzin_planu_z_kalkulatorami_i_bez()
    {
      Element(Definicja("WG PLANU"), 1200m);
      // Plan zones hold 8 hours of a on day 2, and 4 hours of b plus 1 unlabelled hour on day 3.
      // The 1200 splits 8:4 into 800/400 in both modes, and the unlabelled hour is logged and kept
      // out of the base.
      Strefa(b.Dodaj(new DzienPlanu { Pracownik = pracownik, Data = Dn(2) }), praca, 8, "a");
      var dzień = b.Dodaj(new DzienPlanu { Pracownik = pracownik, Data = Dn(3) });
      Strefa(dzień, praca, 4, "b");
      Strefa(dzień, praca, 1, "");

      foreach (var wgKalkulatorów in new[] { true, false })
      {
        b.Config.WgKalkulatorów = wgKalkulatorów;
        var (wynik, log) = Podziel();
        Assert.Equal("A/N 0.00; A/W 800.00; B/N 0.00; B/W 400.00", wynik);
        Assert.Contains("w kalendarzu planu pracy dnia 2026-11-03 w strefie Praca nie wprowadzono", log);
      }
    }

    [Fact]
    public void Wg_podzielnika_dzieli_wg_wag_a_brak_nazwy_albo_podzielnika_ostrzega()
    {
      // Weights of 3:1 give Dział X 750 of the 1000 and 75 of the 100 in charges. Dział Y has no
      // project, so its quarter is dropped and logged. A definition without Nazwa podzielnika and
      // one naming an unknown divider are logged and add nothing.
      var definicja = Definicja("WG PODZIELNIKA");
      definicja.Features["Nazwa podzielnika"] = "Działy";
      var podzielnik = b.Dodaj(new PodzielnikKosztow { Nazwa = "Działy" });
      var dział = b.Dodaj(new CentrumKosztow { Nazwa = "Dział X" });
      dział.Features["Projekt"] = "x";
      podzielnik.Wagi[dział] = 3;
      podzielnik.Wagi[b.Dodaj(new CentrumKosztow { Nazwa = "Dział Y" })] = 1;
      Element(definicja, 1000m, 100m);
      Element(Definicja("WG PODZIELNIKA"), 10m);
      var inna = Definicja("wg podzielnika");
      inna.Features["Nazwa podzielnika"] = "Brak";
      Element(inna, 10m);

      var (wynik, log) = Podziel();

      Assert.Equal("X/N 75.00; X/W 750.00", wynik);
      Assert.Contains("Dla centrum kosztów 'Dział Y' nie ustawiono wartości cechy 'Projekt'", log);
      Assert.Contains("Definicja elementu wynagrodzenia 'WG PODZIELNIKA' związana z sposobem księgowania 'WG PODZIELNIKA' nie ma zdefiniowanej wartości cechy 'Nazwa podzielnika'", log);
      Assert.Contains("nie znaleziono podzielnika kosztów 'Brak'", log);
    }

    [Fact]
    public void Wg_realizacji_dzieli_wg_zestawień_umowy_w_złotych()
    {
      var definicja = Definicja("WG REALIZACJI");
      // With EUR at 4, the contract's statement holds 100 PLN and 50 EUR = 200 PLN, so the 900
      // splits 1:2 into 300 for k1 and 600 for k2. The element outside a contract payment and the
      // contract whose statement runs 2026-10-25..2026-11-05 are logged, and their 10s add
      // nothing.
      b.Dodaj(new TabelaKursowa()).Kursy["EUR"] = 4m;
      var umowa = b.Dodaj(new Umowa { Pracownik = pracownik });
      var zestawienie = b.Dodaj(new ZestawienieUmowy { Umowa = umowa, Okres = new FromTo(Dn(1), Dn(15)) });
      Strefa(zestawienie, praca, 0, "k1").Wartosc = new Currency(100m, "PLN");
      Strefa(zestawienie, praca, 0, "k2").Wartosc = new Currency(50m, "EUR");
      Element(definicja, 900m, 0m, b.Dodaj(new WyplataUmowa { ListaPlac = lista, Pracownik = pracownik, Umowa = umowa }));
      Element(definicja, 10m);
      var poza = b.Dodaj(new Umowa { Pracownik = pracownik });
      Strefa(b.Dodaj(new ZestawienieUmowy { Umowa = poza, Okres = new FromTo(new Date(2026, 10, 25), Dn(5)) }), praca, 0, "k3").Wartosc = new Currency(1m, "PLN");
      Element(definicja, 10m, 0m, b.Dodaj(new WyplataUmowa { ListaPlac = lista, Pracownik = pracownik, Umowa = poza }));

      var (wynik, log) = Podziel();

      Assert.Equal("K1/N 0.00; K1/W 300.00; K2/N 0.00; K2/W 600.00", wynik);
      Assert.Contains("P1 podział wg realizacji dla elementu WG REALIZACJI niepowiązanego z umową.", log);
      Assert.Contains("wg niezgodnego okresu dla zestawienia 2026-10-25..2026-11-05", log);
    }

    [Fact]
    public void Nie_podlega_pomija_się_a_nieznany_sposób_ostrzega_raz_na_definicję()
    {
      // NIE PODLEGA is skipped without a log line. The unknown way is warned about per definition,
      // not per element, so two elements still give only two warnings.
      Element(Definicja("NIE PODLEGA"), 100m, 10m);
      var nieznana = Definicja("Wg humoru");
      Element(nieznana, 100m);
      Element(nieznana, 200m);

      var (wynik, log) = Podziel();

      Assert.Equal("", wynik);
      Assert.DoesNotContain("NIE PODLEGA", log);
      // Once for the wages' split and once for the charges' split of the payment.
      Assert.Equal(2, log.Split("nieobsługianym sposobem księgowania 'WG HUMORU'").Length - 1);
    }

    [Fact]
    public void Podział_kosztów_czyta_się_z_elementu_gdy_cecha_jest_na_elementach()
    {
      // Once WypElement has its own "Podział kosztów", the element's value is read instead of the
      // definition's. The first element uses its own project e, and the second, left empty, adds
      // nothing.
      b.Cecha<WypElement>("Podział kosztów", typeof(string));
      var e = Element(Definicja("WG DEFINICJI", "d"), 100m);
      e.Features["Podział kosztów"] = "wg źródła";
      e.Features["Projekt"] = "e";
      Element(Definicja("WG DEFINICJI", "d"), 50m);

      Assert.Equal("E/N 0.00; E/W 100.00", Podziel().wynik);
    }

    [Fact]
    public void Tylko_do_wypłaty_zeruje_wynagrodzenie_definicji_spoza_wypłaty()
    {
      // With TylkoDoWypłaty on, a definition not marked DoWyplaty keeps its 200 of charges but its
      // wages count as 0. Turning the setting off counts the 1000 too.
      var definicja = Definicja("WG DEFINICJI", "a");
      definicja.DoWyplaty = false;
      Element(definicja, 1000m, 200m);
      Assert.Equal("A/N 200.00; A/W 0.00", Podziel().wynik);

      b.Config.TylkoDoWypłaty = false;
      Assert.Equal("A/N 200.00; A/W 1000.00", Podziel().wynik);
    }

    [Fact]
    public void Tryby_zapisywania_nieopisanych()
    {
      // The element with an empty project is logged by default and dropped silently with
      // NieZapisuj. With DomyślnySymbol it is written under the default symbol.
      Element(Definicja("WG DEFINICJI", "a"), 100m);
      Element(Definicja("WG DEFINICJI", ""), 50m);

      var (wynik, log) = Podziel();
      Assert.Equal("A/N 0.00; A/W 100.00", wynik);
      Assert.Contains("nie ustawiono cechy 'Projekt'", log);

      b.Config.ZapisywanieNieopisanych = ZapisywanieNieopisanych.NieZapisuj;
      (wynik, log) = Podziel();
      Assert.Equal("A/N 0.00; A/W 100.00", wynik);
      Assert.DoesNotContain("OSTRZEŻENIE", log);

      b.Config.ZapisywanieNieopisanych = ZapisywanieNieopisanych.DomyślnySymbol;
      b.Config.DomyślnySymbol = "Bez projektu";
      new OpisAnalitycznyListPłacWorker { Ewidencja = ewidencja }.DodajOpisAnalityczny();
      Assert.Equal(new[] { "2026-11-30 LP 11 Bez projektu Wynagrodzenie (Brutto) 50.00", "2026-11-30 LP 11 A Wynagrodzenie (Brutto) 100.00" }, Opis());
    }

    [Fact]
    public void Typ_cechy_projekt_dzieli_wg_wierszy_projektów()
    {
      // With a row-typed feature, the entry symbol is the Projekt's Kod, here Z1.
      b.Cecha<DefinicjaElementu>("Zlecenie", typeof(Projekt));
      b.Config.TypCechy = TypCechy.Projekt;
      b.Config.NazwaCechy = "Zlecenie";
      var definicja = Definicja("WG DEFINICJI");
      definicja.Features["Zlecenie"] = b.Dodaj(new Projekt { Kod = "Z1" });
      Element(definicja, 100m, 20m);

      new OpisAnalitycznyListPłacWorker { Ewidencja = ewidencja }.DodajOpisAnalityczny();

      Assert.Equal(new[] { "2026-11-30 LP 11 Z1 Narzuty(ZUS) 20.00", "2026-11-30 LP 11 Z1 Wynagrodzenie (Brutto) 100.00" }, Opis());
    }

    [Fact]
    public void Akcja_tylko_dla_ewidencji_listy_płac_z_ustawieniami()
    {
      // A record that is not a payroll list record makes the action throw, and hides and disables
      // it. Turning WorkerAktywny off hides it for the list record too, and so does a database
      // that was never initialized.
      var inna = b.Dodaj(new DokEwidencji { Opis = "Faktura" });
      Assert.Throws<BusException>(() => new OpisAnalitycznyListPłacWorker { Ewidencja = inna }.DodajOpisAnalityczny());
      Assert.False(OpisAnalitycznyListPłacWorker.IsVisibleDodajOpisAnalityczny(inna));
      Assert.False(OpisAnalitycznyListPłacWorker.IsEnabledDodajOpisAnalityczny(inna));

      b.Config.WorkerAktywny = false;
      Assert.False(OpisAnalitycznyListPłacWorker.IsVisibleDodajOpisAnalityczny(ewidencja));

      var pusta = new Baza();
      var bezUstawień = pusta.Dodaj(new ListaPlacEwidencja { Dokument = pusta.Dodaj(new ListaPlac()) });
      Assert.False(OpisAnalitycznyListPłacWorker.IsVisibleDodajOpisAnalityczny(bezUstawień));
    }
  }
}
