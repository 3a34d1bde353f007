/*
 * Menu action that assigns a project to the selected employees' work zones over a period. For each
 * employee it removes absences from the period, then walks each remaining day. Where no work day
 * exists but the schedule plans time, it creates one from the schedule. It then sets the project
 * feature on zones of the chosen definition. Subclasses supply the parameters and their Projekt
 * value through the protected pars field, which the context must set before the action runs. All
 * changes share one transaction that is committed at the end.
 */
using System;
using System.ComponentModel;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Tools;
using Soneta.Types;
using Soneta.Zadania;

namespace Tellatro.Place.KosztyProjektow
{
  public abstract class UstawKalendarzWorker
  {
    public PracownikIdx[] pracownicy;
    protected Params pars;

    [Context]
    public PracownikIdx[] Pracownicy
    {
      set { pracownicy = value; }
    }

    [Action("tellatro Koszty projektów/Dodaj informacje o projekcie",
      Mode = ActionMode.SingleSession | ActionMode.ConfirmSave | ActionMode.Progress,
      Target = ActionTarget.Menu,
      Icon = ActionIcon.WYSIWYG,
      Priority = 101)]
    public void DodajInformację()
    {
      string nazwaCechy = Config.Create(pars).NazwaCechy;
      Log log = new Log();
      int licznik = 0;
      // Progress is written as processed count over total, starting at 0 of N before the first
      // employee.
      int mianownik = pracownicy.Length;
      
      // Commit is reached only after every employee has been processed.
      using (ITransaction t = pars.Session.Logout(true))
      {
        foreach (PracownikIdx idx in pracownicy)
        {
          Pracownik pracownik = idx.Pracownik;
          log.WriteLine(pracownik);
          log.WriteLine(new Percent(licznik++, mianownik));
          KalkulatorPlanu kalkulatorPlanu = new KalkulatorPlanu(pracownik);
          KalkulatorPracy kalkulatorPracy = new KalkulatorPracy(kalkulatorPlanu);
          Periods periods = Periods.New(pars.Okres);

          // Absence periods are subtracted, so absence days are never given the project.
          foreach (OkresNieobecności okresNieobecności in kalkulatorPracy.Nieobecnosci(pars.Okres, true))
            periods -= okresNieobecności.Okres;

          // The plan calculator loads the whole period before days are read from it by date.
          kalkulatorPlanu.LoadOkres(pars.Okres);

          foreach (FromTo fromTo in periods)
          {
            foreach (Date data in fromTo)
            {
              SkopiujDzień(pracownik, kalkulatorPlanu[data], data, nazwaCechy);
            }
          }
        }

        t.Commit();
      }
    }

    private void SkopiujDzień(Pracownik pracownik, Dzien dzień, Date data, string nazwaCechy)
    {
      DzienPracy dzieńPracy = pracownik.DniPracy[data];

      // A missing work day is created only when the schedule plans more than zero time, and it
      // copies the planned day; otherwise that date is skipped.
      if (dzieńPracy == null && dzień.Czas > Time.Zero)
      {
        dzieńPracy = new DzienPracy(pracownik, data);
        KalendModule.GetInstance(pracownik).DniPracy.AddRow(dzieńPracy);
        dzieńPracy.Copy(dzień);
      }

      if (dzieńPracy != null)
        foreach (StrefaPracy strefa in dzieńPracy.Strefy)
          if (strefa.Definicja == pars.DefinicjaStrefy)
          {
            object projekt = strefa.Features[nazwaCechy];

            // Empty features are always filled. A different existing project is overwritten only
            // when ZamieniajZdefiniowane is set.
            if (Tools.EmptyPrj(projekt) || (pars.ZamieniajZdefiniowane && !Tools.EqualPrj(projekt, pars.Projekt)))
              strefa.Features[nazwaCechy] = pars.Projekt;
          }
    }

    public abstract class Params : ContextBase
    {
      private FromTo okres;
      [Priority(10), Required]
      public FromTo Okres
      {
        get { return okres; }
        set
        {
          okres = value;

          // Open-ended ranges are normalised. "All" becomes empty, a missing start becomes the
          // first day of the end's month, and a missing end becomes the last day of the start's
          // month. For example, a range ending on the 15th with no start becomes the 1st to the
          // 15th of that month.
          if (okres == FromTo.All)
            okres = FromTo.Empty;
          else if (okres.From == Date.MinValue)
            okres = new FromTo(new YearMonth(okres.To).FirstDay, okres.To);
          else if (okres.To == Date.MaxValue)
            okres = new FromTo(okres.From, new YearMonth(okres.From).LastDay);

          OnChanged(EventArgs.Empty);
        }
      }

      private DefinicjaStrefy definicjaStrefy;
      [Priority(30), Required]
      public DefinicjaStrefy DefinicjaStrefy
      {
        get { return definicjaStrefy; }
        set { definicjaStrefy = value; OnChanged(EventArgs.Empty); }
      }

      /// <summary>
      /// The zone definition list offers only definitions that are not blocked and are of the work
      /// type.
      /// </summary>
      public object GetListDefinicjaStrefy()
      {
        View view = KalendModule.GetInstance(this).DefinicjeStref.CreateView();
        view.Condition &=
          new FieldCondition.NotEqual("Blokada", true) &
          new FieldCondition.Equal("Typ", TypStrefy.Pracy);

        return view;
      }

      [Priority(40)]
      public bool ZamieniajZdefiniowane
      {
        get { return zamieniajZdefiniowane; }
        set { zamieniajZdefiniowane = value; OnChanged(EventArgs.Empty); }
      }

      private bool zamieniajZdefiniowane = false;

      public Params(Context context) : base(context)
      {
        // The zone definition starts from the configured default.
        definicjaStrefy = Config.Create(this).DomyślnaDefinicja;
      }

      [Browsable(false)]
      public abstract object Projekt { get; }
    }
  }
}
