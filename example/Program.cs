/*
 * Fills an in-memory session with sample data and then runs the add-on's actions in the order a
 * user would, printing what each leaves behind. Main first registers the feature definitions,
 * because reading a feature that has no definition gives null. It then adds zone definitions, two
 * employees with plan days, an absence, a piece-work contract and a November payroll list, and
 * saves once. The SessionService listener is added only after that save, so the sample rows are
 * saved without it and every later save runs it. Each action is called only when its IsVisible
 * check passes (and, for the payroll action, IsEnabled too), with its parameters and employees set
 * in code. All steps share the static session and the November period.
 */
using Soneta.Business;
using Soneta.Business.Db;
using Soneta.Core;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Place;
using Soneta.Types;
using Tellatro.Place.KosztyProjektow;

namespace Example
{
  /// <summary>
  /// Plays the host's part: fills a stand-in database with sample data, registers the session
  /// listener and runs the add-on's actions as a user would from the host's menus.
  /// </summary>
  static class Program
  {
    static readonly Login login = new Login();
    static readonly Session session = login.CreateSession(false, false);
    /// <summary>
    /// November 2026, from the 1st to the 30th: this is the payroll period, the date of every
    /// payroll element (its To, the 30th) and the range that PokażKalendarz prints.
    /// </summary>
    static readonly FromTo listopad = new FromTo(new Date(2026, 11, 1), new Date(2026, 11, 30));

    /// <summary>
    /// Adds the row to the table of the static type T, which ties it to the session and marks it
    /// Added. It returns the same row so that calls can nest, as when a plan day is added inside
    /// its zone's initializer.
    /// </summary>
    static T Dodaj<T>(T row) where T : Row
    {
      session.Tables[typeof(T)].AddRow(row);
      return row;
    }

    /// <summary>
    /// T only picks the table name. With historia true, reading the feature gives a HistoryFeature
    /// whose value depends on the date, and the cast on the premium's Projekt relies on this.
    /// </summary>
    static void Cecha<T>(string nazwa, Type typ, bool historia = false)
    {
      StaticsBusinessModule.GetBusiness(session).FeatureDefs.Add(new FeatureDefinition(session.Tables[typeof(T)].TableName, nazwa, typ, historia));
    }

    static void Main()
    {
      // These are the four row types that carry a project code as a plain string feature.
      foreach (var tabela in new[] { typeof(StrefaPracy), typeof(StrefaKalendarza), typeof(Akord), typeof(WypElement) })
        StaticsBusinessModule.GetBusiness(session).FeatureDefs.Add(new FeatureDefinition(session.Tables[tabela].TableName, "Projekt", typeof(string)));
      Cecha<DefinicjaElementu>("Projekt", typeof(string), true);
      Cecha<DefinicjaElementu>("Podział kosztów", typeof(string));
      Cecha<DefinicjaStrefy>("Podział kosztów", typeof(bool));

      var praca = Dodaj(new DefinicjaStrefy { Nazwa = "Czas pracy", Typ = TypStrefy.Pracy });
      var nadgodziny = Dodaj(new DefinicjaStrefy { Nazwa = "Nadgodziny", Typ = TypStrefy.Godzin });
      var wliczany = Dodaj(new DefinicjaStrefy { Nazwa = "Akord wliczany", Typ = TypStrefy.Godzin, Guid = new Guid("a9394c72-f060-409b-aede-c2b907635ea6") });
      Dodaj(new DefinicjaStrefy { Nazwa = "Akord niewliczany", Typ = TypStrefy.Czas, Guid = new Guid("af253914-f7c2-4c3a-944b-23182ca99db5") });
      praca.Features["Podział kosztów"] = true;
      wliczany.Features["Podział kosztów"] = true;

      var kowalski = Dodaj(new Pracownik { Kod = "001 Kowalski" });
      var nowak = Dodaj(new Pracownik { Kod = "002 Nowak" });
      // Adds ten plan days, 2 to 6 November for each employee, each with one 8-hour Czas pracy
      // zone. No work days are added here, so PokażKalendarz shows only the work days added by
      // later steps.
      foreach (var pracownik in new[] { kowalski, nowak })
        for (Date data = new Date(2026, 11, 2); data <= new Date(2026, 11, 6); data = data.AddDays(1))
          Dodaj(new StrefaKalendarza { Nadrzedny = Dodaj(new DzienPlanu { Pracownik = pracownik, Data = data }), Definicja = praca, Czas = new Time(8, 0) });
      Dodaj(new OkresNieobecności { Pracownik = kowalski, Okres = new FromTo(new Date(2026, 11, 4), new Date(2026, 11, 4)) });

      var akord = Dodaj(new Akord { Pracownik = nowak, Nazwa = "Montaż" });
      // The history starts at Date.MinValue, so akord[date] finds this record for every date.
      akord.Historia.Add(new AkordHistoria(akord, Date.MinValue, new AlgorytmAkordu(true)));
      akord.Features["Projekt"] = "Akord-1";
      var dzieńAkordu = Dodaj(new DzienAkordu { Akord = akord, Data = new Date(2026, 11, 5), Czas = new Time(3, 0) });

      var zasadnicze = Dodaj(new DefinicjaElementu { Nazwa = "Wynagrodzenie zasadnicze", DoWyplaty = true });
      zasadnicze.Features["Podział kosztów"] = "wg pracy";
      var premia = Dodaj(new DefinicjaElementu { Nazwa = "Premia projektowa", DoWyplaty = true });
      premia.Features["Podział kosztów"] = "Wg definicji";
      ((HistoryFeature)premia.Features["Projekt"])[new Date(2026, 1, 1)] = "Prj-B";
      var lista = Dodaj(new ListaPlac { Okres = listopad });
      var ewidencja = Dodaj(new ListaPlacEwidencja { Dokument = lista, Opis = "Lista płac 11/2026" });
      foreach (var pracownik in new[] { kowalski, nowak })
      {
        var wypłata = Dodaj(new Wyplata { ListaPlac = lista, Pracownik = pracownik });
        // Each payroll gets 5000 of base pay with 1000 of charges and an 800 premium with 160 of
        // charges, which makes 5800 and 1160 per employee.
        Dodaj(new WypElement { Wyplata = wypłata, Definicja = zasadnicze, Okres = listopad, Data = listopad.To, Wartosc = 5000m }).Podatki.Narzuty = 1000m;
        Dodaj(new WypElement { Wyplata = wypłata, Definicja = premia, Okres = listopad, Data = listopad.To, Wartosc = 800m }).Podatki.Narzuty = 160m;
      }
      // A definition whose way of splitting nobody set: the split warns about it.
      var ekwiwalent = Dodaj(new DefinicjaElementu { Nazwa = "Ekwiwalent za urlop", DoWyplaty = true });
      // Wyplaty lists rows in the order they were added, so [0] is Kowalski's payroll. This
      // element sets no Narzuty, so they stay 0.
      Dodaj(new WypElement { Wyplata = (Wyplata)lista.Wyplaty[0], Definicja = ekwiwalent, Okres = listopad, Data = listopad.To, Wartosc = 300m });
      // No listener is registered yet, so this save only accepts the rows and every row becomes
      // Unchanged.
      session.Save();

      // The host registers the add-on's session listener.
      login.Listeners.Add(new SessionService());

      Console.WriteLine("== Inicjacja konfiguracji");
      if (InitConfigWorker.IsVisibleInicjacja(session))
        new InitConfigWorker(new Context(session)).Inicjacja();

      Console.WriteLine("== Ustawienia");
      var extender = new KosztyProjektowExtender { Session = session };
      if (extender.IsVisible)
      {
        var config = (Config)extender.KosztyProjektow;
        config.DomyślnaDefinicja = ((IEnumerable<Row>)config.GetListDomyślnaDefinicja()).Cast<DefinicjaStrefy>().First();
        config.ZapisywanieNieopisanych = ZapisywanieNieopisanych.DomyślnySymbol;
        if (!config.IsReadOnlyDomyślnySymbol())
          config.DomyślnySymbol = "Bez projektu";
        // Prints only the properties that Config itself declares, not inherited ones.
        foreach (var właściwość in typeof(Config).GetProperties().Where(p => p.DeclaringType == typeof(Config)))
          Console.WriteLine($"{właściwość.Name} = {właściwość.GetValue(config)}");
      }

      Console.WriteLine("== Dodaj informacje o projekcie");
      if (UstawKalendarzStrWorker.IsVisibleDodajInformację(session))
      {
        var pars = new UstawKalendarzStrWorker.StrParams(new Context(session));
        // The period is open-ended, from 1 November to Date.MaxValue.
        pars.Okres = new FromTo(listopad.From, Date.MaxValue);
        pars.ProjektStr = "Prj-A";
        // Single throws unless the list offers exactly one zone definition.
        pars.DefinicjaStrefy = ((IEnumerable<Row>)pars.GetListDefinicjaStrefy()).Cast<DefinicjaStrefy>().Single();
        var worker = new UstawKalendarzStrWorker { Pars = pars, Pracownicy = new[] { new PracownikIdx(kowalski), new PracownikIdx(nowak) } };
        worker.DodajInformację();
      }
      PokażKalendarz(kowalski, nowak);

      Console.WriteLine("== Usuń informacje o projekcie");
      if (WyczyśćKalendarzWorker.IsVisibleUsuńInformację(session))
      {
        var pars = new WyczyśćKalendarzWorker.Params(new Context(session));
        // Covers only 2 and 3 November, only Kowalski and only the Czas pracy zones.
        pars.Okres = new FromTo(new Date(2026, 11, 2), new Date(2026, 11, 3));
        pars.DefinicjaStrefy = praca;
        var worker = new WyczyśćKalendarzWorker { Pars = pars, Pracownicy = new[] { new PracownikIdx(kowalski) } };
        worker.UsuńInformację();
      }
      PokażKalendarz(kowalski);

      Console.WriteLine("== Zmiana dnia akordu i zapis sesji");
      // The earlier save left this row Unchanged, so setting Czas turns it Modified. Save then
      // calls the listener before accepting the change, and the calendar shows the result.
      dzieńAkordu.Czas = new Time(4, 0);
      session.Save();
      PokażKalendarz(nowak);

      if (OpisAnalitycznyListPłacWorker.IsVisibleDodajOpisAnalityczny(ewidencja) && OpisAnalitycznyListPłacWorker.IsEnabledDodajOpisAnalityczny(ewidencja))
      {
        new OpisAnalitycznyListPłacWorker { Ewidencja = ewidencja }.DodajOpisAnalityczny();
        session.Save();
      }
      foreach (var element in ewidencja.OpisAnalityczny)
        Console.WriteLine($"{element.Data} {element.Opis}: {element.Symbol,-12} {element.Wymiar,-24} {element.Kwota,10:0.00}");
    }

    /// <summary>
    /// For each employee, prints the work days that fall in November in date order, with each
    /// zone's definition, time and Projekt feature (the string default where none was set).
    /// </summary>
    static void PokażKalendarz(params Pracownik[] pracownicy)
    {
      foreach (var pracownik in pracownicy)
        foreach (DzienPracy dzień in pracownik.DniPracy[listopad])
          foreach (var strefa in dzień.Strefy)
            Console.WriteLine($"{pracownik} {dzień.Data} {strefa.Definicja} {strefa.Czas}: {strefa.Features["Projekt"]}");
    }
  }
}
