// A stand-in for the host's API (Soneta.Kalend, Soneta.Kadry, Soneta.Zadania): calendars, employees, projects.
using System.Collections;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

namespace Soneta.Kalend
{
  public enum TypStrefy { Pracy, Godzin, Czas, NieLiczyDoSkładnikówPlus }

  public interface IStrefa
  {
    DefinicjaStrefy Definicja { get; }
    Time Czas { get; }
  }

  public class KalendModule
  {
    readonly Session session;
    KalendModule(Session session) { this.session = session; }
    public static KalendModule GetInstance(ISessionable sessionable) => new KalendModule(sessionable.Session);
    public DefinicjaStrefyTable DefinicjeStref => new DefinicjaStrefyTable(session);
    public Table DniPracy => session.Tables[typeof(DzienPracy)];
    public Table StrefyPracy => session.Tables[typeof(StrefaPracy)];
    public Table DniAkordow => session.Tables[typeof(DzienAkordu)];

    public class DefinicjaStrefyTable : Table
    {
      internal DefinicjaStrefyTable(Session session) : base(session, typeof(DefinicjaStrefy)) { }
      public DefinicjaStrefy this[Guid guid] =>
        Session.Rows<DefinicjaStrefy>().FirstOrDefault(d => d.Guid == guid) ?? throw new RowNotFoundException();
      public bool Contains(Guid guid) => Session.Rows<DefinicjaStrefy>().Any(d => d.Guid == guid);
    }
  }

  public class DefinicjaStrefy : Row
  {
    public DefinicjaStrefy() { Guid = Guid.NewGuid(); }
    public Guid Guid { get => Get<Guid>(); set => Set(value); }
    public string Nazwa { get => Get<string>(); set => Set(value); }
    public TypStrefy Typ { get => Get<TypStrefy>(); set => Set(value); }
    public bool Blokada { get => Get<bool>(); set => Set(value); }
    public override string ToString() => Nazwa;
  }

  public class DzienPracy : Row
  {
    public DzienPracy(Pracownik pracownik, Date data) { Pracownik = pracownik; Data = data; }
    public Pracownik Pracownik { get => Get<Pracownik>(); set => Set(value); }
    public Date Data { get => Get<Date>(); set => Set(value); }
    public List<StrefaPracy> Strefy => Rows<StrefaPracy>(s => s.Dzien == this);

    /// <summary>Adds to this day one zone for each zone of the day given.</summary>
    public void Copy(Dzien dzień)
    {
      foreach (var s in dzień)
      {
        var strefa = new StrefaPracy(this);
        Session.Tables[typeof(StrefaPracy)].AddRow(strefa);
        strefa.Definicja = s.Definicja;
        strefa.Praca.Czas = s.Czas;
      }
    }
  }

  public class Praca
  {
    public Time Czas { get; set; }
  }

  public class StrefaPracy : Row, IStrefa
  {
    public StrefaPracy(DzienPracy dzień) { Dzien = dzień; }
    public DzienPracy Dzien { get => Get<DzienPracy>(); set => Set(value); }
    public DefinicjaStrefy Definicja { get => Get<DefinicjaStrefy>(); set => Set(value); }
    public Praca Praca { get; } = new Praca();
    public Time Czas => Praca.Czas;
  }

  /// <summary>A zone of a plan day, of a work summary or of a contract summary (Nadrzedny).</summary>
  public class StrefaKalendarza : Row, IStrefa
  {
    public Row Nadrzedny { get => Get<Row>(); set => Set(value); }
    public DefinicjaStrefy Definicja { get => Get<DefinicjaStrefy>(); set => Set(value); }
    public Time Czas { get => Get<Time>(); set => Set(value); }
    public Currency Wartosc { get => Get<Currency>(); set => Set(value); }
  }

  public class DzienPlanu : Row
  {
    public Pracownik Pracownik { get => Get<Pracownik>(); set => Set(value); }
    public Date Data { get => Get<Date>(); set => Set(value); }
    public List<StrefaKalendarza> Strefy => Rows<StrefaKalendarza>(s => s.Nadrzedny == this);
  }

  public class ZestawieniePracy : Row
  {
    public Pracownik Pracownik { get => Get<Pracownik>(); set => Set(value); }
    public FromTo Okres { get => Get<FromTo>(); set => Set(value); }
    public List<StrefaKalendarza> Strefy => Rows<StrefaKalendarza>(s => s.Nadrzedny == this);
  }

  public class OkresNieobecności : Row
  {
    public Pracownik Pracownik { get => Get<Pracownik>(); set => Set(value); }
    public FromTo Okres { get => Get<FromTo>(); set => Set(value); }
  }

  /// <summary>A calculator's day: its zones, and the work time of its zones of type Pracy.</summary>
  public class Dzien : IEnumerable<Dzien.Strefa>
  {
    readonly List<Strefa> strefy;
    internal Dzien(Date data, IEnumerable<IStrefa> bazowe)
    {
      Data = data;
      strefy = bazowe.Select(s => new Strefa(s)).ToList();
      Czas = strefy.Where(s => s.Definicja.Typ == TypStrefy.Pracy).Aggregate(Time.Zero, (c, s) => c + s.Czas);
    }
    public Date Data { get; }
    public Time Czas { get; }
    public IEnumerator<Strefa> GetEnumerator() => strefy.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public class Strefa : IStrefa
    {
      internal Strefa(IStrefa bazowa) { Bazowa = bazowa; Definicja = bazowa.Definicja; Czas = bazowa.Czas; }
      public DefinicjaStrefy Definicja { get; }
      public Time Czas { get; }
      public object Bazowa { get; }
    }
  }

  public abstract class Kalkulator
  {
    public abstract Dzien this[Date data] { get; }
    public IEnumerable<Dzien> this[FromTo okres] => okres.Select(d => this[d]).ToList();
  }

  /// <summary>Days from the employee's plan days; a day with no plan has no zones and no time.</summary>
  public class KalkulatorPlanu : Kalkulator
  {
    internal readonly Pracownik Pracownik;
    public KalkulatorPlanu(Pracownik pracownik) { Pracownik = pracownik; }
    public void LoadOkres(FromTo okres) { }
    public override Dzien this[Date data] =>
      new Dzien(data, (IEnumerable<IStrefa>)Pracownik.DniPlanu[data]?.Strefy ?? new IStrefa[0]);
  }

  /// <summary>Days from the employee's work days, and from the plan where there is none.</summary>
  public class KalkulatorPracy : Kalkulator
  {
    readonly KalkulatorPlanu plan;
    public KalkulatorPracy(KalkulatorPlanu plan) { this.plan = plan; }
    public override Dzien this[Date data] =>
      plan.Pracownik.DniPracy[data] is DzienPracy dzień ? new Dzien(data, dzień.Strefy) : plan[data];
    public IEnumerable<OkresNieobecności> Nieobecnosci(FromTo okres, bool całe) =>
      plan.Pracownik.Session.Rows<OkresNieobecności>().Where(n => n.Pracownik == plan.Pracownik && n.Okres.Intersects(okres)).ToList();
  }

  public class AlgorytmAkordu
  {
    public AlgorytmAkordu(bool pomniejszaCzas) { PomniejszaCzas = pomniejszaCzas; }
    public bool PomniejszaCzas { get; }
  }

  public class AkordHistoria
  {
    public AkordHistoria(Akord akord, Date od, AlgorytmAkordu algorytm) { Akord = akord; Od = od; Algorytm = algorytm; }
    public Akord Akord { get; }
    public Date Od { get; }
    public AlgorytmAkordu Algorytm { get; }
  }

  public class Akord : Row
  {
    public Pracownik Pracownik { get => Get<Pracownik>(); set => Set(value); }
    public string Nazwa { get => Get<string>(); set => Set(value); }
    public List<AkordHistoria> Historia { get; } = new List<AkordHistoria>();
    public SubTable<DzienAkordu> Dni => new SubTable<DzienAkordu>(Rows<DzienAkordu>(d => d.Akord == this), d => new FromTo(d.Data, d.Data));
    /// <summary>The history record valid on the day.</summary>
    public AkordHistoria this[Date data] => Historia.Where(h => h.Od <= data).OrderBy(h => h.Od).LastOrDefault();
    public override string ToString() => Nazwa;
  }

  public class DzienAkordu : Row
  {
    public Akord Akord { get => Get<Akord>(); set => Set(value); }
    public Date Data { get => Get<Date>(); set => Set(value); }
    public Time Czas { get => Get<Time>(); set => Set(value); }
  }
}

namespace Soneta.Kadry
{
  public class Pracownik : Row
  {
    public string Kod { get => Get<string>(); set => Set(value); }
    public SubTable<DzienPracy> DniPracy => new SubTable<DzienPracy>(Rows<DzienPracy>(d => d.Pracownik == this), d => new FromTo(d.Data, d.Data));
    public SubTable<DzienPlanu> DniPlanu => new SubTable<DzienPlanu>(Rows<DzienPlanu>(d => d.Pracownik == this), d => new FromTo(d.Data, d.Data));
    public SubTable<ZestawieniePracy> Zestawienia => new SubTable<ZestawieniePracy>(Rows<ZestawieniePracy>(z => z.Pracownik == this), z => z.Okres);
    public List<Akord> Akordy => Rows<Akord>(a => a.Pracownik == this);
    public CzasyPracownika Czasy => new CzasyPracownika(this);
    public TabelaKursowa GetTabelaKursowa(Date data) => Session.Rows<TabelaKursowa>().FirstOrDefault();
    public override string ToString() => Kod;
  }

  /// <summary>An employee's history record; its features are those of the employee.</summary>
  public class PracHistoria : Row, IHistory
  {
    public Pracownik Pracownik { get => Get<Pracownik>(); set => Set(value); }
    public IRow Parent => Pracownik;
  }

  public class PracownikIdx
  {
    public PracownikIdx(Pracownik pracownik) { Pracownik = pracownik; }
    public Pracownik Pracownik { get; }
  }

  public class CzasyPracownika
  {
    readonly Pracownik pracownik;
    internal CzasyPracownika(Pracownik pracownik) { this.pracownik = pracownik; }
    public KalkulatorPlanu KalkPlanu => new KalkulatorPlanu(pracownik);
    public KalkulatorPracy KalkPracy => new KalkulatorPracy(KalkPlanu);
  }

  public class Umowa : Row
  {
    public Pracownik Pracownik { get => Get<Pracownik>(); set => Set(value); }
    public SubTable<ZestawienieUmowy> Zestawienia => new SubTable<ZestawienieUmowy>(Rows<ZestawienieUmowy>(z => z.Umowa == this), z => z.Okres);
  }

  public class ZestawienieUmowy : Row
  {
    public Umowa Umowa { get => Get<Umowa>(); set => Set(value); }
    public FromTo Okres { get => Get<FromTo>(); set => Set(value); }
    public List<StrefaKalendarza> Strefy => Rows<StrefaKalendarza>(s => s.Nadrzedny == this);
  }
}

namespace Soneta.Zadania
{
  public class Projekt : Row
  {
    public string Kod { get => Get<string>(); set => Set(value); }
    public override string ToString() => Kod;
  }
}
