/*
 * Checks the calendar actions that set or clear the project feature on calendar zones. The fixture
 * adds a "Projekt" text feature on StrefaPracy and two Pracy zones, praca and inna. It then adds
 * two employees, each with plan days 2026-11-02..04 holding a 6-hour praca zone and a 2-hour inna
 * zone, and saves. The helper Dodaj picks the text or the row worker by the type of its project
 * argument. It always works on praca over that fixed range, so a test varies only the project, the
 * replace flag and the employees.
 */
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using Soneta.Zadania;
using Tellatro.Place.KosztyProjektow;
using Xunit;

namespace KosztyProjektow.Tests
{
  public class KalendarzTests
  {
    /// <summary>
    /// xUnit creates a new instance for every test, so each test starts from its own fresh database
    /// built by the constructor.
    /// </summary>
    readonly Baza b = new Baza();
    readonly DefinicjaStrefy praca, inna;
    readonly Pracownik p1, p2;
    static readonly Date d2 = new Date(2026, 11, 2), d3 = new Date(2026, 11, 3), d4 = new Date(2026, 11, 4);
    static readonly FromTo okres = new FromTo(d2, d4);

    public KalendarzTests()
    {
      b.Cecha<StrefaPracy>("Projekt", typeof(string));
      praca = b.Strefa("Praca", TypStrefy.Pracy);
      inna = b.Strefa("Praca zdalna", TypStrefy.Pracy);
      b.Inicjacja();
      p1 = b.Dodaj(new Pracownik { Kod = "P1" });
      p2 = b.Dodaj(new Pracownik { Kod = "P2" });
      foreach (var p in new[] { p1, p2 })
        foreach (var d in okres)
        {
          var dzień = b.Dodaj(new DzienPlanu { Pracownik = p, Data = d });
          b.Dodaj(new StrefaKalendarza { Nadrzedny = dzień, Definicja = praca, Czas = new Time(6, 0) });
          b.Dodaj(new StrefaKalendarza { Nadrzedny = dzień, Definicja = inna, Czas = new Time(2, 0) });
        }
      b.Session.Save();
    }

    void Dodaj(object projekt, bool zamieniaj = false, params Pracownik[] pracownicy)
    {
      UstawKalendarzWorker worker;
      UstawKalendarzWorker.Params p;
      // A Projekt row selects the row worker and its RefParams, and anything else is cast to
      // string, so any other type throws InvalidCastException.
      if (projekt is Projekt wiersz)
      {
        var pars = new UstawKalendarzRefWorker.RefParams(new Context(b.Session)) { ProjektRef = wiersz };
        worker = new UstawKalendarzRefWorker { Pars = pars };
        p = pars;
      }
      else
      {
        var pars = new UstawKalendarzStrWorker.StrParams(new Context(b.Session)) { ProjektStr = (string)projekt };
        worker = new UstawKalendarzStrWorker { Pars = pars };
        p = pars;
      }
      // Both params types are held as UstawKalendarzWorker.Params, so the shared fields are set
      // once through p.
      p.Okres = okres;
      p.DefinicjaStrefy = praca;
      p.ZamieniajZdefiniowane = zamieniaj;
      worker.Pracownicy = pracownicy.Select(x => new PracownikIdx(x)).ToArray();
      worker.DodajInformację();
    }

    /// <summary>
    /// Gives null when the employee has no work day on that date, and Single throws unless the day
    /// holds exactly one zone of that definition.
    /// </summary>
    static object Projekt(Pracownik p, Date d, DefinicjaStrefy def) =>
      p.DniPracy[d]?.Strefy.Single(s => s.Definicja == def).Features["Projekt"];

    [Fact]
    public void Dodaj_informację_tekstową_oznacza_strefy_wybranej_definicji()
    {
      Assert.True(UstawKalendarzStrWorker.IsVisibleDodajInformację(b.Session));

      Dodaj("PRJ", false, p1, p2);

      foreach (var p in new[] { p1, p2 })
        foreach (var d in okres)
        {
          // DniPracy was empty before, so the action builds each work day from its plan day,
          // copying both zones with their hours, and labels only the praca zone; an unset text
          // feature reads as "".
          Assert.Equal("PRJ", Projekt(p, d, praca));
          Assert.Equal("", Projekt(p, d, inna));
          Assert.Equal(new Time(6, 0), p.DniPracy[d].Strefy.Single(s => s.Definicja == praca).Czas);
        }
    }

    [Fact]
    public void Dodaj_informację_o_projekcie_jako_wierszu()
    {
      // TypCechy.Projekt needs a feature of type Projekt with NazwaCechy pointing to it, and then
      // only the row worker is offered.
      b.Config.TypCechy = TypCechy.Projekt;
      b.Cecha<StrefaPracy>("Zlecenie", typeof(Projekt));
      b.Config.NazwaCechy = "Zlecenie";
      var projekt = b.Dodaj(new Projekt { Kod = "Z1" });
      Assert.True(UstawKalendarzRefWorker.IsVisibleDodajInformację(b.Session));
      Assert.False(UstawKalendarzStrWorker.IsVisibleDodajInformację(b.Session));

      Dodaj(projekt, false, p1, p2);

      foreach (var p in new[] { p1, p2 })
        foreach (var d in okres)
        {
          Assert.Same(projekt, p.DniPracy[d].Strefy.Single(s => s.Definicja == praca).Features["Zlecenie"]);
          // With a row-typed feature, the untouched zone reads null rather than "".
          Assert.Null(p.DniPracy[d].Strefy.Single(s => s.Definicja == inna).Features["Zlecenie"]);
        }
    }

    [Fact]
    public void Usuń_informację_zdejmuje_projekt_ze_stref_wybranej_definicji_w_okresie()
    {
      Dodaj("PRJ", false, p1, p2);
      // Every zone on d3 gets "INNY" so the clear can be seen to touch only praca zones inside its
      // period.
      foreach (var p in new[] { p1, p2 })
        foreach (var s in p.DniPracy[d3].Strefy)
          s.Features["Projekt"] = "INNY";
      Assert.True(WyczyśćKalendarzWorker.IsVisibleUsuńInformację(b.Session));

      // The clear covers d2..d3 only, so d4 keeps "PRJ" and the inna zone on d3 keeps "INNY".
      var pars = new WyczyśćKalendarzWorker.Params(new Context(b.Session)) { Okres = new FromTo(d2, d3), DefinicjaStrefy = praca };
      new WyczyśćKalendarzWorker { Pars = pars, Pracownicy = new[] { new PracownikIdx(p1), new PracownikIdx(p2) } }.UsuńInformację();

      foreach (var p in new[] { p1, p2 })
      {
        Assert.Equal("", Projekt(p, d2, praca));
        Assert.Equal("", Projekt(p, d3, praca));
        Assert.Equal("INNY", Projekt(p, d3, inna));
        Assert.Equal("PRJ", Projekt(p, d4, praca));
      }
    }

    [Fact]
    public void Dodaj_informację_pomija_nieobecności_i_dni_bez_planu_a_zostawia_dni_pracy()
    {
      var d5 = new Date(2026, 11, 5);
      // p1 is absent on d3, and p2 gets its own 1-hour work day on d5, where no plan day exists.
      b.Dodaj(new OkresNieobecności { Pracownik = p1, Okres = new FromTo(d3, d3) });
      var własny = b.Dodaj(new DzienPracy(p2, d5));
      b.Dodaj(new StrefaPracy(własny) { Definicja = praca }).Praca.Czas = new Time(1, 0);

      // The worker is built directly here so the period can reach d5, beyond the helper's fixed
      // range.
      UstawKalendarzWorker worker = new UstawKalendarzStrWorker { Pars = new UstawKalendarzStrWorker.StrParams(new Context(b.Session)) { ProjektStr = "PRJ", Okres = new FromTo(d2, d5), DefinicjaStrefy = praca } };
      worker.Pracownicy = new[] { new PracownikIdx(p1), new PracownikIdx(p2) };
      worker.DodajInformację();

      // The absence day gets no work day, and p1 has nothing to copy on d5. p2's own d5 day is
      // labelled but keeps its single zone and its hour.
      Assert.Null(p1.DniPracy[d3]);
      Assert.Null(p1.DniPracy[d5]);
      Assert.Equal("PRJ", Projekt(p1, d4, praca));
      Assert.Equal("PRJ", Projekt(p2, d3, praca));
      Assert.Equal("PRJ", Projekt(p2, d5, praca));
      Assert.Equal(new Time(1, 0), p2.DniPracy[d5].Strefy.Single().Czas);
    }

    [Fact]
    public void Inny_projekt_zastępuje_się_tylko_z_zamienianiem_zdefiniowanych()
    {
      // Without replacing, "nowy" leaves the existing project. With replacing, "stary" still
      // leaves "STARY", so a name that differs only in case counts as the same project, and only
      // "NOWY" replaces it.
      Dodaj("STARY", false, p1);
      Dodaj("nowy", false, p1);
      Assert.Equal("STARY", Projekt(p1, d2, praca));

      Dodaj("stary", true, p1);
      Assert.Equal("STARY", Projekt(p1, d2, praca));

      Dodaj("NOWY", true, p1);
      Assert.Equal("NOWY", Projekt(p1, d2, praca));
      Assert.True(Tools.EqualPrj(new Guid("a9394c72-f060-409b-aede-c2b907635ea6"), new Guid("a9394c72-f060-409b-aede-c2b907635ea6")));
    }

    [Fact]
    public void Okres_parametrów_zawęża_się_do_miesiąca()
    {
      var pars = new UstawKalendarzStrWorker.StrParams(new Context(b.Session));
      var parsUsuń = new WyczyśćKalendarzWorker.Params(new Context(b.Session));

      // A period set on either params class is narrowed to one month: All becomes Empty, and an
      // open start is cut to the first day of the end's month. An open end is cut to the last day
      // of the start's month, so 2026-02-10..MaxValue becomes 2026-02-10..2026-02-28.
      pars.Okres = FromTo.All;
      parsUsuń.Okres = FromTo.All;
      Assert.Equal(FromTo.Empty, pars.Okres);
      Assert.Equal(FromTo.Empty, parsUsuń.Okres);

      pars.Okres = new FromTo(Date.MinValue, new Date(2026, 2, 10));
      parsUsuń.Okres = new FromTo(Date.MinValue, new Date(2026, 2, 10));
      Assert.Equal(new FromTo(new Date(2026, 2, 1), new Date(2026, 2, 10)), pars.Okres);
      Assert.Equal(pars.Okres, parsUsuń.Okres);

      pars.Okres = new FromTo(new Date(2026, 2, 10), Date.MaxValue);
      parsUsuń.Okres = new FromTo(new Date(2026, 2, 10), Date.MaxValue);
      Assert.Equal(new FromTo(new Date(2026, 2, 10), new Date(2026, 2, 28)), pars.Okres);
      Assert.Equal(pars.Okres, parsUsuń.Okres);
    }

    [Fact]
    public void Definicja_strefy_parametrów_zaczyna_od_domyślnej_i_listy_podają_typ_pracy_i_godzin()
    {
      // New params start from DomyślnaDefinicja even though it is a Godzin zone. The set worker
      // lists unlocked Pracy zones and the clear worker lists Godzin ones.
      var godzin = b.Strefa("Nadgodziny", TypStrefy.Godzin);
      b.Strefa("Zablokowana", TypStrefy.Pracy, blokada: true);
      b.Config.DomyślnaDefinicja = godzin;

      var pars = new UstawKalendarzStrWorker.StrParams(new Context(b.Session));
      var parsUsuń = new WyczyśćKalendarzWorker.Params(new Context(b.Session));

      Assert.Same(godzin, pars.DefinicjaStrefy);
      Assert.Same(godzin, parsUsuń.DefinicjaStrefy);
      Assert.Equal(new Row[] { praca, inna }, (IEnumerable<Row>)pars.GetListDefinicjaStrefy());
      Assert.Equal(new Row[] { godzin }, (IEnumerable<Row>)parsUsuń.GetListDefinicjaStrefy());
    }

    [Fact]
    public void Widoczność_akcji_zależy_od_typu_cechy_i_ustawień()
    {
      // An uninitialized database offers none of the actions, and after Inicjacja the text feature
      // type offers the text and clear actions but not the row one.
      var pusta = new Baza();
      Assert.False(UstawKalendarzStrWorker.IsVisibleDodajInformację(pusta.Session));
      Assert.False(UstawKalendarzRefWorker.IsVisibleDodajInformację(pusta.Session));
      Assert.False(WyczyśćKalendarzWorker.IsVisibleUsuńInformację(pusta.Session));

      Assert.True(UstawKalendarzStrWorker.IsVisibleDodajInformację(b.Session));
      Assert.False(UstawKalendarzRefWorker.IsVisibleDodajInformację(b.Session));
      Assert.True(WyczyśćKalendarzWorker.IsVisibleUsuńInformację(b.Session));
    }
  }
}
