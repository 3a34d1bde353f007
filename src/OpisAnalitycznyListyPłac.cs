/*
 * Splits a payroll list's costs by project and writes the totals as analytic description rows on
 * the list's register entry. PodzielKoszty runs two cost-splitting passes over the same payouts
 * into one dictionary keyed by project and dimension name. The first pass adds element values
 * under the salary dimension and the second adds element surcharges under the surcharge dimension.
 * PrzygotujOpis sorts the keys and adds one row per non-zero total. Settings read from the first
 * payout's configuration decide how amounts without a project are treated.
 */
using System.Collections;
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Ksiega;
using Soneta.Place;
using Soneta.Tools;
using Soneta.Zadania;

namespace Tellatro.Place.KosztyProjektow
{
  public class OpisAnalitycznyListyPłac<T> where T : System.IComparable
  {
    private readonly ListaPlacEwidencja ewidencja;
    private readonly ICollection wypłaty;
    private readonly Log log;
    private readonly ZapisywanieNieopisanych zapisywanieNieopisanych;
    private readonly string domyślnySymbol;
    private readonly bool tylkoDoWypłaty;

    /// <summary>
    /// Chains to the list constructor first, then keeps the register entry, which PrzygotujOpis
    /// requires; the list-only constructor leaves it null.
    /// </summary>
    public OpisAnalitycznyListyPłac(ListaPlacEwidencja ewidencja, Log log)
      : this(ewidencja.ListaPlac.Wyplaty, log)
    {
      this.ewidencja = ewidencja;
    }

    public OpisAnalitycznyListyPłac(IList wypłaty, Log log)
    {
      this.wypłaty = wypłaty;
      this.log = log;

      // With no payouts the settings keep their defaults: NieUwzględniaj as the first enum member,
      // a null default symbol, and false.
      if (wypłaty.Count > 0)
      {
        Config config = Config.Create((ISessionable)wypłaty[0]);
        zapisywanieNieopisanych = config.ZapisywanieNieopisanych;
        domyślnySymbol = config.DomyślnySymbol;
        tylkoDoWypłaty = config.TylkoDoWypłaty;
      }
    }

    public Dictionary<MyTuple<T, string>, decimal> PodzielKoszty(
      string nazwaCechy, 
      string wymiarWynagrodzenie, 
      string wymiarNarzuty)
    {
      var wynik = new Dictionary<MyTuple<T, string>, decimal>();

      // Element values are zeroed for elements not marked for payout while TylkoDoWypłaty is on.
      // The flag passed to the splitter is true unless the setting is NieUwzględniaj.
      new DzielenieKosztówZaEtat<T, MyTuple<T, string>>(log, nazwaCechy, zapisywanieNieopisanych != ZapisywanieNieopisanych.NieUwzględniaj,
        (element, projekt) => new MyTuple<T, string>(projekt, wymiarWynagrodzenie),
        element => tylkoDoWypłaty && !element.Definicja.DoWyplaty ? decimal.Zero : element.Wartosc).DodajKoszty(wynik, wypłaty);

      // Passing the same result dictionary makes both dimensions' totals end up in one map.
      new DzielenieKosztówZaEtat<T, MyTuple<T, string>>(log, nazwaCechy, zapisywanieNieopisanych != ZapisywanieNieopisanych.NieUwzględniaj,
        (element, projekt) => new MyTuple<T, string>(projekt, wymiarNarzuty),
        element => element.Podatki.Narzuty).DodajKoszty(wynik, wypłaty);

      // Under NieZapisuj, keys whose project is null or prints as empty are dropped. The
      // dictionary is rebuilt instead of having keys removed while it is enumerated.
      if (zapisywanieNieopisanych == ZapisywanieNieopisanych.NieZapisuj)
      {
        var stareWyniki = wynik;
        wynik = new Dictionary<MyTuple<T, string>, decimal>();

        foreach (var nowy in stareWyniki.Keys)
          if (SymbolOK(nowy.Value1))
            wynik.Add(nowy, stareWyniki[nowy]);
      }

      return wynik;
    }

    /// <summary>
    /// Without a register entry this throws before any costs are computed.
    /// </summary>
    public void PrzygotujOpis(string nazwaCechy, string wymiarWynagrodzenie, string wymiarNarzuty)
    {
      if (ewidencja == null)
        throw new BusException(CoreTools.Translate("Nie wskazani ewidencji. Przygotowanie opisu nie jest możliwe."));

      var wynik = PodzielKoszty(nazwaCechy, wymiarWynagrodzenie, wymiarNarzuty);
      var lista = new List<MyTuple<T, string>>(wynik.Keys);
      // MyNTuple ordering sorts by project first, then by dimension name case-insensitively, which
      // fixes the order in which rows are added.
      lista.Sort();

      foreach (var o in lista)
        DodajElementOpisu(o, wynik[o]);
    }

    private void DodajElementOpisu(MyTuple<T, string> symbol, decimal kwota)
    {
      // A total of exactly zero adds no row.
      if (kwota == decimal.Zero)
        return;

      ElementOpisuEwidencji elementOpisu = new ElementOpisuEwidencji(ewidencja);
      KsiegaModule ksiega = KsiegaModule.GetInstance(ewidencja);
      ksiega.OpisAnalityczny.AddRow(elementOpisu);
      // The row takes the end date of the payroll list's period.
      elementOpisu.Data = ewidencja.ListaPlac.Okres.To;
      elementOpisu.Opis = ewidencja.Opis;
      elementOpisu.Kwota = kwota;
      elementOpisu.Wymiar = symbol.Value2;
      // A null or empty project falls back to the configured default symbol.
      elementOpisu.Symbol = SymbolOK(symbol.Value1) ? symbol.Value1.ToString() : domyślnySymbol;
    }

    /// <summary>
    /// A symbol counts as set only when it is not null and its text is not empty.
    /// </summary>
    private static bool SymbolOK(T symbol)
    {
      return symbol != null && symbol.ToString() != "";
    }
  }
}
