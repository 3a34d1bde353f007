/*
 * Checks initialization, which is offered only until it has run and then enables the settings and
 * writes their defaults. It links the two piecework zones found by the Guids from Baza. When only
 * one of the two zones exists, that one is linked, the other stays null and synchronization stays
 * off.
 */
using Soneta.Kalend;
using Tellatro.Place.KosztyProjektow;
using Xunit;

namespace KosztyProjektow.Tests
{
  public class InicjacjaTests
  {
    [Fact]
    public void Inicjacja_włącza_ustawienia_i_zapisuje_domyślne()
    {
      var b = new Baza();
      var wliczany = b.Strefa("Akord wliczany", TypStrefy.Godzin, Baza.Wliczany);
      var niewliczany = b.Strefa("Akord niewliczany", TypStrefy.Czas, Baza.Niewliczany);
      // The action is offered before it runs and hidden afterwards.
      Assert.True(InitConfigWorker.IsVisibleInicjacja(b.Session));

      b.Inicjacja();

      Assert.True(Config.Enabled(b.Session));
      Assert.False(InitConfigWorker.IsVisibleInicjacja(b.Session));
      var c = b.Config;
      Assert.Equal("Projekt", c.NazwaCechy);
      Assert.Equal("Wynagrodzenie (Brutto)", c.WymiarWynagrodzenie);
      Assert.Equal("Narzuty(ZUS)", c.WymiarNarzuty);
      Assert.Equal(TypCechy.Tekst, c.TypCechy);
      Assert.Equal("<brak>", c.DomyślnySymbol);
      Assert.True(c.WorkerAktywny);
      Assert.Null(c.DomyślnaDefinicja);
      Assert.Same(wliczany, c.AkordWliczany);
      Assert.Same(niewliczany, c.AkordNiewliczany);
      Assert.True(c.SynchronizacjaAktywna);
    }

    [Fact]
    public void Inicjacja_bez_jednej_definicji_akordu_zostawia_ją_pustą_i_synchronizację_wyłączoną()
    {
      var b = new Baza();
      var wliczany = b.Strefa("Akord wliczany", TypStrefy.Godzin, Baza.Wliczany);

      b.Inicjacja();

      Assert.Same(wliczany, b.Config.AkordWliczany);
      Assert.Null(b.Config.AkordNiewliczany);
      Assert.False(b.Config.SynchronizacjaAktywna);
    }
  }
}
