/*
 * Checks the add-on's settings object. The tests cover when the extender shows it, which defaults
 * its getters fall back to when nothing is stored, how the default symbol and the zone definitions
 * are stored and read back, and when a setting turns read-only. Each test builds its own Baza, so
 * nothing written in one test is seen by another. A second session opened from the same Login does
 * see what the first one wrote.
 */
using Soneta.Business;
using Soneta.Kalend;
using Tellatro.Place.KosztyProjektow;
using Xunit;

namespace KosztyProjektow.Tests
{
  public class ConfigTests
  {
    [Fact]
    public void Ustawienia_widać_po_inicjacji_i_odczytują_zapisane_wartości()
    {
      var b = new Baza();
      var extender = new KosztyProjektowExtender { Session = b.Session };
      // Before Inicjacja the extender reports itself hidden, and it turns visible in the same
      // session once initialization has stored the settings.
      Assert.False(extender.IsVisible);

      b.Inicjacja();

      Assert.True(extender.IsVisible);
      // Each read of KosztyProjektow is cast to Config, and the later read must see the values
      // assigned through this one.
      var config = (Config)extender.KosztyProjektow;
      Assert.Equal("Projekt", config.NazwaCechy);
      config.NazwaCechy = "Zlecenie";
      config.TypCechy = TypCechy.Projekt;
      config.ZapisywanieNieopisanych = ZapisywanieNieopisanych.NieZapisuj;
      config.WgKalkulatorów = false;
      var odczyt = (Config)extender.KosztyProjektow;
      Assert.Equal("Zlecenie", odczyt.NazwaCechy);
      Assert.Equal(TypCechy.Projekt, odczyt.TypCechy);
      Assert.Equal(ZapisywanieNieopisanych.NieZapisuj, odczyt.ZapisywanieNieopisanych);
      Assert.False(odczyt.WgKalkulatorów);
    }

    [Fact]
    public void Brak_atrybutów_daje_wartości_domyślne_getterów()
    {
      // No Inicjacja runs here, so no attribute is stored and every value comes from its getter's
      // fallback.
      var config = new Baza().Config;

      Assert.True(config.WgKalkulatorów);
      Assert.True(config.TylkoDoWypłaty);
      Assert.Equal(TypCechy.Tekst, config.TypCechy);
      Assert.Equal(ZapisywanieNieopisanych.NieUwzględniaj, config.ZapisywanieNieopisanych);
      Assert.False(config.SynchronizacjaAktywna);
      Assert.Null(config.AkordWliczany);
    }

    [Fact]
    public void Domyślny_symbol_pusty_to_brak_i_edytowalny_tylko_w_trybie_domyślnego_symbolu()
    {
      var b = new Baza();
      var config = b.Config;
      // An empty symbol reads back as "<brak>", not as a blank.
      config.DomyślnySymbol = "";
      Assert.Equal("<brak>", config.DomyślnySymbol);

      // The symbol is editable only in DomyślnySymbol mode, and a session created with true as its
      // first argument keeps it read-only even after the mode change.
      Assert.True(config.IsReadOnlyDomyślnySymbol());
      config.ZapisywanieNieopisanych = ZapisywanieNieopisanych.DomyślnySymbol;
      Assert.False(config.IsReadOnlyDomyślnySymbol());
      Assert.True(Config.Create(b.Login.CreateSession(true, false)).IsReadOnlyDomyślnySymbol());
    }

    [Fact]
    public void Definicje_stref_zapisuje_się_przez_guid()
    {
      var b = new Baza();
      var godzin = b.Strefa("Nadgodziny", TypStrefy.Godzin);
      var czas = b.Strefa("Czas", TypStrefy.Czas);
      var config = b.Config;

      config.DomyślnaDefinicja = godzin;
      config.AkordNiewliczany = czas;
      // The zone is stored as its Guid string, and resolving that string gives the same row
      // object, even from a fresh session.
      Assert.Equal(godzin.Guid.ToString(), config.GetAttribute("DomyślnaDefinicja", typeof(string), null));
      Assert.Same(godzin, Config.Create(b.Login.CreateSession(false, false)).DomyślnaDefinicja);
      Assert.Same(czas, config.AkordNiewliczany);

      // Null is stored as "" and reads back null, and a Guid that matches no zone also reads back
      // null instead of throwing.
      config.DomyślnaDefinicja = null;
      Assert.Equal("", config.GetAttribute("DomyślnaDefinicja", typeof(string), null));
      Assert.Null(config.DomyślnaDefinicja);

      config.SetAttribute("AkordNiewliczany", Guid.NewGuid().ToString());
      Assert.Null(config.AkordNiewliczany);
    }

    [Fact]
    public void Synchronizacja_wymaga_obu_stref_akordu()
    {
      var b = new Baza();
      b.Strefa("Akord wliczany", TypStrefy.Godzin, Baza.Wliczany);
      b.Strefa("Akord niewliczany", TypStrefy.Czas, Baza.Niewliczany);
      b.Inicjacja();
      var config = b.Config;
      // Inicjacja found both zones at their Guids from Baza, so synchronization starts on and
      // editable.
      Assert.True(config.SynchronizacjaAktywna);
      Assert.False(config.IsReadOnlySynchronizacjaAktywna());

      var wliczany = config.AkordWliczany;
      // Clearing either piecework zone turns synchronization off and read-only, even right after
      // it was set true, so its value depends on both zones being set.
      config.AkordWliczany = null;
      Assert.False(config.SynchronizacjaAktywna);
      Assert.True(config.IsReadOnlySynchronizacjaAktywna());

      config.AkordWliczany = wliczany;
      config.SynchronizacjaAktywna = true;
      config.AkordNiewliczany = null;
      Assert.False(config.SynchronizacjaAktywna);
      Assert.True(config.IsReadOnlySynchronizacjaAktywna());
    }

    [Fact]
    public void Listy_definicji_stref_podają_odblokowane_strefy_swojego_typu()
    {
      var b = new Baza();
      b.Strefa("Praca", TypStrefy.Pracy);
      var godzin = b.Strefa("Nadgodziny", TypStrefy.Godzin);
      b.Strefa("Zablokowana", TypStrefy.Godzin, blokada: true);
      var czas = b.Strefa("Czas", TypStrefy.Czas);
      b.Strefa("Stara", TypStrefy.Czas, blokada: true);
      var config = b.Config;

      // Each picker lists only unlocked zones of its own type, Godzin for the first two and Czas
      // for the last, and leaves out Pracy zones.
      Assert.Equal(new Row[] { godzin }, (IEnumerable<Row>)config.GetListDomyślnaDefinicja());
      Assert.Equal(new Row[] { godzin }, (IEnumerable<Row>)config.GetListAkordWliczany());
      Assert.Equal(new Row[] { czas }, (IEnumerable<Row>)config.GetListAkordNiewliczany());
    }
  }
}
