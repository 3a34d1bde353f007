/*
 * Text variant of the calendar worker: the project is chosen as a string from the F.Projekty
 * dictionary list and returned as the value written into zone features. It is offered only when
 * the feature is enabled and configured for the Tekst type.
 */
using System.ComponentModel;
using Soneta.Business;
using Soneta.Tools;
using Soneta.Types;

namespace Tellatro.Place.KosztyProjektow
{
  public class UstawKalendarzStrWorker : UstawKalendarzWorker
  {
    [Context]
    public StrParams Pars
    {
      // Storing into the base field lets the shared action run with these text parameters.
      set { pars = value; }
    }

    #region Visible

    public static bool IsVisibleDodajInformację(ISessionable session)
    {
      if (session == null || !Config.Enabled(session))
        return false;

      return Config.Create(session).TypCechy == TypCechy.Tekst;
    }

    #endregion Visible

    public class StrParams : UstawKalendarzWorker.Params
    {
      private string projektStr;

      [Priority(20), Required]
      [Caption("Projekt")]
      [Dictionary("F.Projekty", ForceFromList = true, ReadOnly = true, ManualList = true)]
      public string ProjektStr
      {
        get { return projektStr; }
        set { projektStr = value; OnChanged(System.EventArgs.Empty); }
      }

      [Browsable(false)]
      public override object Projekt
      {
        get { return projektStr; }
      }

      public StrParams(Context context) : base(context) { }
    }
  }
}
