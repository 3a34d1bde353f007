/*
 * Hooks into session saving to rebuild employees' work-day zones from piecework day entries. On
 * each save, if the feature and synchronisation are enabled, it collects employee/date pairs from
 * added, modified or deleted piecework day rows. For each pair it removes the day's piecework
 * zones and adds new ones with the piecework time and project feature. The calendar module and the
 * two zone definitions are held in fields for one save only and are cleared in finally.
 */
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;

namespace Tellatro.Place.KosztyProjektow
{
  /// <summary>
  /// Only Saving does any work; every other listener callback has an empty body.
  /// </summary>
  public class SessionService : ISessionListener
  {
    private KalendModule kalend;
    private DefinicjaStrefy akord_wliczany;
    private DefinicjaStrefy akord_niewliczany;

    #region ISessionListener Members

    public void BusinessCommit(Session session)
    {
    }

    public void Created(Session session)
    {
    }

    public void OnAdded(Row row)
    {
    }

    public void OnDeleted(Row row)
    {
    }

    public void OnDeleting(Row row)
    {
    }

    public void OnLoaded(Row row)
    {
    }

    public void Saved(Session session)
    {
    }

    public void Saving(Session session)
    {
      OnSaving(session);
    }

    public void ServerSaved(Session session)
    {
    }

    public void ServerSaving(Session session)
    {
    }

    #endregion

    private void OnSaving(Session session)
    {
      if (!Config.Enabled(session))
        return;

      Config config = Config.Create(session);

      if (!config.SynchronizacjaAktywna)
        return;

      try
      {
        kalend = KalendModule.GetInstance(session);
        string nazwaCechy = config.NazwaCechy;
        Set<KeyValuePair<Pracownik, Date>> zmiany = new Set<KeyValuePair<Pracownik, Date>>();

        foreach (DzienAkordu dzieńAkordu in kalend.DniAkordow.Rows.Loaded)
        {
          Date data;
          Pracownik pracownik;

          // Added and modified rows give their current date and employee directly.
          if (dzieńAkordu.State == RowState.Added || dzieńAkordu.State == RowState.Modified)
          {
            data = dzieńAkordu.Data;
            pracownik = dzieńAkordu.Akord.Pracownik;
          }
          else if (dzieńAkordu.State == RowState.Deleted)
          {
            // A deleted row whose status carries the Server flag is skipped. Otherwise its date
            // and parent are read by field name through the indexer.
            if ((dzieńAkordu.Status & ZbiorStatusBusinessRow.Server) != 0)
              continue;

            data = (Date)dzieńAkordu["Data"];

            Akord akord = (Akord)dzieńAkordu["Akord"];

            // When the parent piecework record is deleted as well, its employee is likewise read
            // by field name, with the same Server-flag skip.
            if (akord.State == RowState.Deleted)
            {
              if ((akord.Status & ZbiorStatusBusinessRow.Server) != 0)
                continue;

              pracownik = (Pracownik)akord["Pracownik"];
            }
            else
              pracownik = akord.Pracownik;
          }
          else
            continue;

          // Employees being deleted in this save get no rebuild.
          if (pracownik.State != RowState.Deleted)
            zmiany.Add(new KeyValuePair<Pracownik, Date>(pracownik, data));
        }

        if (zmiany.Count > 0)
        {
          // The zone definitions are fetched only when at least one pair was collected.
          akord_wliczany = config.AkordWliczany;
          akord_niewliczany = config.AkordNiewliczany;

          foreach (var zmiana in zmiany)
            KopiujCzasPracyNaAkordach(zmiana.Key, zmiana.Value, nazwaCechy);
        }
      }
      finally
      {
        // Clearing here, even after an exception, keeps this save's module and definitions from
        // reaching a later call.
        kalend = null;
        akord_wliczany = null;
        akord_niewliczany = null;
      }
    }

    /// <summary>
    /// Rebuilds one employee's day. It ensures a work day exists, drops the zones using either
    /// piecework definition, then adds one zone per piecework record that has time on that date.
    /// </summary>
    private void KopiujCzasPracyNaAkordach(Pracownik pracownik, Date data, string nazwaCechy)
    {
      DzienPracy dzień = pracownik.DniPracy[data];

      // With no work day on that date, a new one is added to the calendar module and its zones are
      // passed to KillAll.
      if (dzień == null)
      {
        dzień = new DzienPracy(pracownik, data);
        kalend.DniPracy.AddRow(dzień);
        Soneta.Core.Tools.KillAll(dzień.Strefy);
      }
      else
        foreach (StrefaPracy strefaPracy in dzień.Strefy)
          if (strefaPracy.Definicja == akord_wliczany || strefaPracy.Definicja == akord_niewliczany)
            strefaPracy.Delete();

      foreach (Akord akord in pracownik.Akordy)
      {
        DzienAkordu dzieńAkordu = akord.Dni[data];

        // A record with no day entry, or with zero or empty time, adds nothing, so clearing an
        // entry's time just removes its zone.
        if (dzieńAkordu != null && dzieńAkordu.Czas != Time.Zero && dzieńAkordu.Czas != Time.Empty)
        {
          AkordHistoria akordHistoria = akord[data];
          StrefaPracy strefaPracy = new StrefaPracy(dzień);
          kalend.StrefyPracy.AddRow(strefaPracy);
          // The piecework history valid on the date picks the counted definition when its
          // algorithm's PomniejszaCzas is set, and the uncounted one otherwise.
          strefaPracy.Definicja = akordHistoria.Algorytm.PomniejszaCzas ? akord_wliczany : akord_niewliczany;
          strefaPracy.Praca.Czas = dzieńAkordu.Czas;
          object projekt = akordHistoria.Akord.Features[nazwaCechy];

          // The project feature is copied only when non-empty; otherwise the new zone's feature is
          // left unset.
          if (!Tools.EmptyPrj(projekt))
            strefaPracy.Features[nazwaCechy] = projekt;
        }
      }
    }
  }
}
