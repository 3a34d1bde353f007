/*
 * Project-reference variant of the calendar worker: its parameters hold a Projekt object and
 * return it as the value written into zone features. It is offered only when the feature is
 * enabled and configured for the Projekt type.
 */
using System.ComponentModel;
using Soneta.Business;
using Soneta.Kalend;
using Soneta.Tools;
using Soneta.Types;
using Soneta.Zadania;

namespace Tellatro.Place.KosztyProjektow
{
  public class UstawKalendarzRefWorker : UstawKalendarzWorker
  {
    [Context]
    public RefParams Pars
    {
      // The context injects these parameters into the base class's pars field, which
      // DodajInformację reads.
      set { pars = value; }
    }

    #region Visible

    public static bool IsVisibleDodajInformację(ISessionable session)
    {
      if (session == null || !Config.Enabled(session))
        return false;

      return Config.Create(session).TypCechy == TypCechy.Projekt;
    }

    #endregion Visible

    public class RefParams : UstawKalendarzWorker.Params
    {
      private Projekt projektRef;

      [Priority(20), Required]
      [Caption("Projekt")]
      public Projekt ProjektRef
      {
        get { return projektRef; }
        // OnChanged is raised after the field is stored.
        set { projektRef = value; OnChanged(System.EventArgs.Empty); }
      }

      [Browsable(false)]
      public override object Projekt
      {
        get { return projektRef; }
      }

      public RefParams(Context context) : base(context) { }
    }
  }
}
