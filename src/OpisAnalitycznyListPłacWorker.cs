/*
 * Toolbar action on a payroll-list accounting record that fills in its analytic description. It
 * runs OpisAnalitycznyListyPłac with the feature name and the two dimension names from Config.
 * Setting Ewidencja also derives listaPłac, which the action requires, and the static enable and
 * visibility checks repeat that derivation on the record they receive. Config.TypCechy chooses
 * string or Row as the project type.
 */
using System;
using Soneta.Core;
using Soneta.Business;
using Soneta.Tools;
using Soneta.Place;
using Soneta.Types;

namespace Tellatro.Place.KosztyProjektow
{
    public class OpisAnalitycznyListPłacWorker : ISessionable
    {
        ListaPlac listaPłac;
        DokEwidencji ewidencja;

        public Session Session
        {
            // Null until the context sets Ewidencja.
            get { return ewidencja == null ? null : ewidencja.Session; }
        }

        [ContextAttribute]
        [Required]
        public DokEwidencji Ewidencja
        {
            set
            {
                ewidencja = value;
                // listaPłac is null when the record's document is not a ListaPlac, and in that
                // case the action throws.
                listaPłac = GetListaPłac(ewidencja);
            }
        }

        static ListaPlac GetListaPłac(DokEwidencji ewidencja)
        {
            return ewidencja == null ? null : ewidencja.Dokument as ListaPlac;
        }

        [Action("Dodaj opis analityczny", Target = ActionTarget.ToolbarWithText, Mode = ActionMode.ReadOnlySession | ActionMode.IgnoreChanges, Priority = 101, Icon = ActionIcon.Process)]
        public void DodajOpisAnalityczny()
        {
            if (listaPłac == null) throw new BusException(CoreTools.Translate("Czynność może być wykonywana wyłącznie dla ewidencji list płac."));

            Log log = new Log(CoreTools.Translate("Opis analityczny"), true);

            // The edits run in one transaction that is committed after the description is
            // prepared. A TypCechy other than Tekst or Projekt commits without making any change.
            using (var t = Session.Logout(true))
            {
                Config c = Config.Create(Session);
                switch (c.TypCechy)
                {
                    case TypCechy.Tekst:
                        new OpisAnalitycznyListyPłac<string>((ListaPlacEwidencja)ewidencja, log).PrzygotujOpis(c.NazwaCechy, c.WymiarWynagrodzenie, c.WymiarNarzuty);
                        
                        break;
                    case TypCechy.Projekt:
                        new OpisAnalitycznyListyPłac<Row>((ListaPlacEwidencja)ewidencja, log).PrzygotujOpis(c.NazwaCechy, c.WymiarWynagrodzenie, c.WymiarNarzuty);
                        break;
                }

                t.Commit();
            }
        }


        public static bool IsEnabledDodajOpisAnalityczny(DokEwidencji ewidencja)
        {
            // Enabled only for payroll lists whose analytic description is still empty, so an
            // existing description is not rebuilt.
            return GetListaPłac(ewidencja) != null && ewidencja.OpisAnalityczny.IsEmpty;
        }

        public static bool IsVisibleDodajOpisAnalityczny(DokEwidencji ewidencja)
        {
            // Visible only for ListaPlacEwidencja records when the configuration is enabled and
            // WorkerAktywny is switched on in it.
            return ewidencja is ListaPlacEwidencja && Config.Enabled(ewidencja) && Config.Create(ewidencja).WorkerAktywny;
        }
  
    }
}
