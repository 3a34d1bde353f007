// A stand-in for the host's API (Soneta.Place, Soneta.Core, Soneta.Ksiega): payroll, registry and cost rows.
using System.Collections;
using Soneta.Business;
using Soneta.Config;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Ksiega;
using Soneta.Types;

namespace Soneta.Place
{
  public class PlaceModule
  {
    readonly Session session;
    PlaceModule(Session session) { this.session = session; }
    public static PlaceModule GetInstance(ISessionable sessionable) => new PlaceModule(sessionable.Session);
    public CfgNodeProxy Config => new CfgNodeProxy(new CfgNode(session, session.Login.ConfigRoot).FindSubNode("Place", true));
  }

  public class ListaPlac : Row
  {
    public FromTo Okres { get => Get<FromTo>(); set => Set(value); }
    public IList Wyplaty => Rows<Wyplata>(w => w.ListaPlac == this);
  }

  public class ListaPlacEwidencja : DokEwidencji
  {
    public ListaPlac ListaPlac => Dokument as ListaPlac;
  }

  public class Wyplata : Row
  {
    public ListaPlac ListaPlac { get => Get<ListaPlac>(); set => Set(value); }
    public Pracownik Pracownik { get => Get<Pracownik>(); set => Set(value); }
    public List<WypElement> Elementy => Rows<WypElement>(e => e.Wyplata == this);
    public PodzielnikKosztow PodzielnikKosztow(string nazwa) => Rows<PodzielnikKosztow>(p => p.Nazwa == nazwa).FirstOrDefault();
  }

  public class WyplataUmowa : Wyplata
  {
    public Umowa Umowa { get => Get<Umowa>(); set => Set(value); }
  }

  public class DefinicjaElementu : Row
  {
    public string Nazwa { get => Get<string>(); set => Set(value); }
    public bool DoWyplaty { get => Get<bool>(); set => Set(value); }
    public override string ToString() => Nazwa;
  }

  public class Podatki
  {
    public decimal Narzuty { get; set; }
  }

  public class WypElement : Row
  {
    public Wyplata Wyplata { get => Get<Wyplata>(); set => Set(value); }
    public Pracownik Pracownik => Wyplata.Pracownik;
    public DefinicjaElementu Definicja { get => Get<DefinicjaElementu>(); set => Set(value); }
    public FromTo Okres { get => Get<FromTo>(); set => Set(value); }
    public Date Data { get => Get<Date>(); set => Set(value); }
    public decimal Wartosc { get => Get<decimal>(); set => Set(value); }
    public Podatki Podatki { get; } = new Podatki();
    /// <summary>The row the element was computed from, or null.</summary>
    public object BazaZrodla { get => Get<object>(); set => Set(value); }
    public override string ToString() => Definicja?.Nazwa;
  }
}

namespace Soneta.Core
{
  public static class Tools
  {
    /// <summary>Parts of amount in proportion to the weights, rounded to 2 places, that add up to amount.</summary>
    public static decimal[] Divide(decimal amount, decimal[] weights) => Divide(amount, weights, 2);

    internal static decimal[] Divide(decimal amount, decimal[] weights, int decimals)
    {
      var parts = new decimal[weights.Length];
      if (parts.Length == 0) return parts;
      decimal total = weights.Sum();
      int largest = 0;
      for (int i = 0; i < parts.Length; i++)
      {
        parts[i] = Math.Round(amount * weights[i] / total, decimals, MidpointRounding.AwayFromZero);
        if (Math.Abs(weights[i]) > Math.Abs(weights[largest])) largest = i;
      }
      parts[largest] += amount - parts.Sum();
      return parts;
    }

    public static void KillAll(IEnumerable rows)
    {
      foreach (Row row in rows.Cast<Row>().ToList())
        row.Delete();
    }
  }

  public class DokEwidencji : Row
  {
    public Row Dokument { get => Get<Row>(); set => Set(value); }
    public string Opis { get => Get<string>(); set => Set(value); }
    public SubTable<ElementOpisuEwidencji> OpisAnalityczny => new SubTable<ElementOpisuEwidencji>(Rows<ElementOpisuEwidencji>(e => e.Ewidencja == this));
  }

  public interface IElementSlownika : IRow
  {
  }

  public class CentrumKosztow : Row, IElementSlownika
  {
    public string Nazwa { get => Get<string>(); set => Set(value); }
    public override string ToString() => Nazwa;
  }

  public class PozycjaPodzialu
  {
    internal PozycjaPodzialu(IElementSlownika element, decimal wartosc) { ElementPodzialowy = element; Wartosc = wartosc; }
    public IElementSlownika ElementPodzialowy { get; }
    public decimal Wartosc { get; }
  }

  public class PodzielnikKosztow : Row
  {
    public string Nazwa { get => Get<string>(); set => Set(value); }
    public Dictionary<IElementSlownika, decimal> Wagi { get; } = new Dictionary<IElementSlownika, decimal>();

    /// <summary>The amount split by the weights among the elements; the parts add up to the amount.</summary>
    public IEnumerable<PozycjaPodzialu> Podziel(Date data, decimal kwota, int decimals)
    {
      var elementy = Wagi.Keys.ToList();
      var części = Tools.Divide(kwota, elementy.Select(e => Wagi[e]).ToArray(), decimals);
      return elementy.Select((e, i) => new PozycjaPodzialu(e, części[i])).ToList();
    }
  }

  /// <summary>Rates to PLN by currency symbol.</summary>
  public class TabelaKursowa : Row
  {
    public Dictionary<string, decimal> Kursy { get; } = new Dictionary<string, decimal>();
    public Currency Przelicz(Currency kwota, Date data) => new Currency(Math.Round(kwota.Value * Kursy[kwota.Symbol], 2), "PLN");
  }
}

namespace Soneta.Ksiega
{
  public class KsiegaModule
  {
    readonly Session session;
    KsiegaModule(Session session) { this.session = session; }
    public static KsiegaModule GetInstance(ISessionable sessionable) => new KsiegaModule(sessionable.Session);
    public Table OpisAnalityczny => session.Tables[typeof(ElementOpisuEwidencji)];
  }

  public class ElementOpisuEwidencji : Row
  {
    public ElementOpisuEwidencji(DokEwidencji ewidencja) { Ewidencja = ewidencja; }
    public DokEwidencji Ewidencja { get => Get<DokEwidencji>(); set => Set(value); }
    public Date Data { get => Get<Date>(); set => Set(value); }
    public string Opis { get => Get<string>(); set => Set(value); }
    public decimal Kwota { get => Get<decimal>(); set => Set(value); }
    public string Wymiar { get => Get<string>(); set => Set(value); }
    public string Symbol { get => Get<string>(); set => Set(value); }
  }
}
