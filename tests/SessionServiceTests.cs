/*
 * Tests a SessionService listener, registered on the test base's login, that turns piecework days
 * (DzienAkordu) into work-calendar zones when the session is saved. The constructor defines a
 * "Projekt" feature, three zone definitions, one employee and one piecework with project A1. Each
 * test then adds, changes or deletes rows, saves, and compares the day's zones through Strefy,
 * which formats each one as "definition time project".
 */
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using Tellatro.Place.KosztyProjektow;
using Xunit;

namespace KosztyProjektow.Tests
{
  public class SessionServiceTests
  {
    readonly Baza b = new Baza();
    readonly DefinicjaStrefy praca, wliczany, niewliczany;
    readonly Pracownik pracownik;
    readonly Akord akord;
    static readonly Date dzień = new Date(2026, 11, 5);

    public SessionServiceTests()
    {
      // Both zones and pieceworks carry the "Projekt" string feature, because the expected zone
      // strings repeat the piecework's project.
      b.Cecha<StrefaPracy>("Projekt", typeof(string));
      b.Cecha<Akord>("Projekt", typeof(string));
      praca = b.Strefa("Praca", TypStrefy.Pracy);
      wliczany = b.Strefa("Akord wliczany", TypStrefy.Godzin, Baza.Wliczany);
      niewliczany = b.Strefa("Akord niewliczany", TypStrefy.Czas, Baza.Niewliczany);
      b.Inicjacja();
      // The listener is added before any rows, so the setup rows are already saved with it
      // listening.
      b.Login.Listeners.Add(new SessionService());
      pracownik = b.Dodaj(new Pracownik { Kod = "P1" });
      akord = Akord(true, "A1");
      b.Session.Save();
    }

    Akord Akord(bool pomniejszaCzas, string projekt)
    {
      var a = b.Dodaj(new Akord { Pracownik = pracownik });
      // A history entry from Date.MinValue covers every day until a later entry starts. With
      // pomniejszaCzas true the day lands in "Akord wliczany", and with false in "Akord
      // niewliczany".
      a.Historia.Add(new AkordHistoria(a, Date.MinValue, new AlgorytmAkordu(pomniejszaCzas)));
      a.Features["Projekt"] = projekt;
      return a;
    }

    DzienAkordu DzieńAkordu(Akord a, int godziny) => b.Dodaj(new DzienAkordu { Akord = a, Data = dzień, Czas = new Time(godziny, 0) });

    /// <summary>
    /// Returns an empty sequence when the employee has no work day on dzień, so a missing day and
    /// an empty one both satisfy Assert.Empty.
    /// </summary>
    IEnumerable<string> Strefy() =>
      pracownik.DniPracy[dzień]?.Strefy.Select(s => $"{s.Definicja} {s.Czas} {s.Features["Projekt"]}") ?? new string[0];

    [Fact]
    public void Zapis_sesji_przenosi_dzień_akordu_do_kalendarza()
    {
      var d = DzieńAkordu(akord, 3);
      b.Session.Save();
      Assert.Equal(new[] { "Akord wliczany 3:00 A1" }, Strefy());

      d.Czas = new Time(5, 0);
      b.Session.Save();
      Assert.Equal(new[] { "Akord wliczany 5:00 A1" }, Strefy());

      d.Delete();
      b.Session.Save();
      Assert.Empty(Strefy());
    }

    [Fact]
    public void Dzień_odbudowuje_się_raz_ze_strefą_na_każdy_akord_a_inne_strefy_zostają()
    {
      var dzieńPracy = b.Dodaj(new DzienPracy(pracownik, dzień));
      // This manual 8:00 "Praca" zone must survive the rebuild and stay first.
      b.Dodaj(new StrefaPracy(dzieńPracy) { Definicja = praca }).Praca.Czas = new Time(8, 0);
      DzieńAkordu(akord, 2);
      DzieńAkordu(Akord(false, ""), 1);
      // The 0-hour day of A3 yields no zone, and the day with an empty project yields a zone with
      // a trailing blank.
      DzieńAkordu(Akord(false, "A3"), 0);
      b.Session.Save();

      Assert.Equal(new[] { "Praca 8:00 ", "Akord wliczany 2:00 A1", "Akord niewliczany 1:00 " }, Strefy());
    }

    [Fact]
    public void Algorytm_akordu_czyta_się_z_historii_na_dzień()
    {
      // This entry starts on dzień itself, so it overrides the Date.MinValue entry and the day
      // becomes "niewliczany".
      akord.Historia.Add(new AkordHistoria(akord, dzień, new AlgorytmAkordu(false)));
      DzieńAkordu(akord, 3);
      b.Session.Save();

      Assert.Equal(new[] { "Akord niewliczany 3:00 A1" }, Strefy());
    }

    [Fact]
    public void Usunięty_akord_z_dniami_znika_z_kalendarza()
    {
      var drugi = Akord(false, "A2");
      DzieńAkordu(akord, 3);
      var d = DzieńAkordu(drugi, 2);
      b.Session.Save();

      d.Delete();
      drugi.Delete();
      b.Session.Save();

      Assert.Equal(new[] { "Akord wliczany 3:00 A1" }, Strefy());
    }

    [Fact]
    public void Wiersze_serwerowe_i_usunięty_pracownik_są_pomijane()
    {
      var d = DzieńAkordu(akord, 3);
      b.Session.Save();

      // A row with Server status is skipped, so deleting it leaves the 3:00 zone untouched.
      d.Status = ZbiorStatusBusinessRow.Server;
      d.Delete();
      b.Session.Save();
      Assert.Equal(new[] { "Akord wliczany 3:00 A1" }, Strefy());

      var drugi = DzieńAkordu(akord, 4);
      b.Session.Save();
      // The piecework itself is marked Server, so deleting it and its day still keeps the 4:00
      // zone.
      akord.Status = ZbiorStatusBusinessRow.Server;
      drugi.Delete();
      akord.Delete();
      b.Session.Save();
      Assert.Equal(new[] { "Akord wliczany 4:00 A1" }, Strefy());

      var inny = b.Dodaj(new Pracownik { Kod = "P2" });
      var a = b.Dodaj(new Akord { Pracownik = inny });
      b.Dodaj(new DzienAkordu { Akord = a, Data = dzień, Czas = new Time(1, 0) });
      // The employee is deleted in the same save, so no work day is created for it.
      inny.Delete();
      b.Session.Save();
      Assert.Null(inny.DniPracy[dzień]);
    }

    [Fact]
    public void Bez_synchronizacji_albo_ustawień_nic_się_nie_zmienia()
    {
      b.Config.SynchronizacjaAktywna = false;
      DzieńAkordu(akord, 3);
      b.Session.Save();
      Assert.Null(pracownik.DniPracy[dzień]);

      // A fresh Baza without Inicjacja or zone definitions also creates nothing.
      var pusta = new Baza();
      pusta.Login.Listeners.Add(new SessionService());
      var p = pusta.Dodaj(new Pracownik());
      var a = pusta.Dodaj(new Akord { Pracownik = p });
      pusta.Dodaj(new DzienAkordu { Akord = a, Data = dzień, Czas = new Time(1, 0) });
      pusta.Session.Save();
      Assert.Null(p.DniPracy[dzień]);
    }
  }
}
