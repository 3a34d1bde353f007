/*
 * Removes the value of the configured feature from the work zones of the selected employees within
 * a chosen period, limited to zones of one chosen definition. Params collects and normalizes the
 * period and the zone definition, and the two context setters inject the employees and those
 * parameters before the action runs. UsuńInformację walks every day of every employee inside one
 * transaction, logging progress as it goes, and commits once at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Kadry;
using Soneta.Kalend;
using Soneta.Types;
using Soneta.Tools;

namespace Tellatro.Place.KosztyProjektow
    {
    public class WyczyśćKalendarzWorker
        {
        /// <summary>
        /// Filled by the Pracownicy context setter, and read by the action for the employee list
        /// and its length.
        /// </summary>
        public PracownikIdx[] pracownicy;

        public class Params : ContextBase
            {
            private FromTo okres;
            private DefinicjaStrefy definicjaStrefy;

            [Required]
            [Priority(10)]
            public FromTo Okres
                {
                get { return okres; }
                set
                    {
                    okres = value;
                    // All becomes Empty, and an open-ended period is closed to one month, for
                    // example an unset start with an end in some month starts on that month's
                    // first day.
                    if(okres == FromTo.All)
                        okres = FromTo.Empty;
                    else if(okres.From == Date.MinValue)
                        okres = new FromTo(new YearMonth(okres.To).FirstDay, okres.To);
                    else if(okres.To == Date.MaxValue)
                        okres = new FromTo(okres.From, new YearMonth(okres.From).LastDay);

                    OnChanged(EventArgs.Empty);
                    }
                }
            [Required]
            [Priority(30)]
            public DefinicjaStrefy DefinicjaStrefy
                {
                get { return definicjaStrefy; }
                set
                    {
                    definicjaStrefy = value;

                    OnChanged(EventArgs.Empty);
                    }
                }
            public Params(Soneta.Business.Context context) : base(context)
                {
                // Preselects the configured default definition, which is null when none is set or
                // it no longer resolves.
                definicjaStrefy = Config.Create(this).DomyślnaDefinicja;
                }
            /// <summary>
            /// Uses the same filter as the configuration's default definition picker: definitions
            /// that are not blocked and are of type Godzin.
            /// </summary>
            public object GetListDefinicjaStrefy()
                {
                View view = KalendModule.GetInstance(this).DefinicjeStref.CreateView();
                view.Condition &= new FieldCondition.NotEqual("Blokada", true);
                view.Condition &= new FieldCondition.Equal("Typ", TypStrefy.Godzin);
                return view;
                }
            }


        public Params pars;
        [Context]
        public PracownikIdx[] Pracownicy
            {
            set
                {
                pracownicy = value;
                }
            }
        [Context]
        public Params Pars
            {
            set
                {
                pars = value;
                }
            }
        [Action("tellatro Koszty projektów/Usuń informacje o projekcie", Target = ActionTarget.ToolbarWithText, Mode = ActionMode.SingleSession | ActionMode.ConfirmSave | ActionMode.Progress, Icon = ActionIcon.Delete, Priority = 102)]
        public void UsuńInformację()
            {
            // The feature name is read once, so every removal in this run uses the same name.
            string nazwaCechy = Config.Create(pars).NazwaCechy;
            Log logger = new Log();
            int pos = 0;
            int cnt = pracownicy.Length;
            // All removals share this transaction and are committed only after every employee has
            // been processed.
            using(ITransaction trans = pars.Session.Logout(true))
                {
                foreach(PracownikIdx pracIdx in pracownicy)
                    {
                    Pracownik prac = pracIdx.Pracownik;
                    logger.WriteLine(prac);
                    // The post-increment reports the position before the current employee, so the
                    // first step shows 0 of cnt.
                    logger.WriteLine(new Percent(pos++, cnt));
                    foreach(DzienPracy dzień in prac.DniPracy[pars.Okres])
                        UsuńDzień(dzień, nazwaCechy);
                    }
                trans.Commit();
                }
            }

        public static bool IsVisibleUsuńInformację(ISessionable session)
            {
            return session != null && Config.Enabled(session);
            }
        /// <summary>
        /// Only zones whose definition matches the chosen one and that hold a non-empty value for
        /// the feature have it removed, while the zone itself stays.
        /// </summary>
        private void UsuńDzień(DzienPracy dzień, string nazwaCechy)
            {
            foreach(StrefaPracy strefa in dzień.Strefy)
                {
                if(strefa.Definicja != pars.DefinicjaStrefy)
                    continue;
                object featVal = strefa.Features[nazwaCechy];
                if(Tools.EmptyPrj(featVal))
                    continue;
                strefa.Features.Remove(nazwaCechy);
                }
            }
        }
    }
