/*
 * Adds a menu action that writes the module's configuration branch with default values. Each of
 * two known time-zone definition GUIDs is stored only when the calendar module contains it, and
 * synchronisation is switched on only if both are present. The changes are made in an editing
 * transaction that is committed before the session is saved. The action is shown only while
 * Config.Enabled is false for the session.
 */
using System;
using Soneta.Business;
using Soneta.Types;
using Soneta.Kalend;
using Soneta.Tools;
using Soneta.Config;
using Soneta.Place;

namespace Tellatro.Place.KosztyProjektow
{
    public class InitConfigWorker : ContextBase
    {
        /// <summary>
        /// Zone definitions looked up in KalendModule.DefinicjeStref; a missing one is stored as an
        /// empty string.
        /// </summary>
        static Guid akord_wliczany_guid = new Guid("a9394c72-f060-409b-aede-c2b907635ea6");
        static Guid akord_niewliczany_guid = new Guid("af253914-f7c2-4c3a-944b-23182ca99db5");

        public InitConfigWorker(Soneta.Business.Context context)
            : base(context)
        {
        }

        [Action("tellatro Koszty projektów/Inicjacja konfiguracji", Target = ActionTarget.Menu, Mode = ActionMode.SingleSession, Priority = 1000, Icon = ActionIcon.Process)]
        public void Inicjacja()
        {
            // The action works in its own session, which is disposed when the action ends.
            using var session = Session.Login.CreateSession(false, true);
            var kalendModule = KalendModule.GetInstance(session);
            using (var t = session.Logout(true))
            {
                var node = PlaceModule.GetInstance(session).Config.Node.AddNode(Config.KeyName, CfgNodeType.Branch);
                node.AddAttribute(@"NazwaCechy", AttributeType.String, @"Projekt");
                node.AddAttribute(@"WymiarWynagrodzenie", AttributeType.String, @"Wynagrodzenie (Brutto)");
                node.AddAttribute(@"WymiarNarzuty", AttributeType.String, @"Narzuty(ZUS)");
                node.AddAttribute(@"TypCechy", AttributeType.Int, (int)TypCechy.Tekst);
                node.AddAttribute(@"ZapisywanieNieopisanych", AttributeType.Int, (int)ZapisywanieNieopisanych.NieUwzględniaj);
                node.AddAttribute(@"DomyślnySymbol", AttributeType.String, @"<brak>");
                node.AddAttribute(@"WorkerAktywny", AttributeType.Bool, true);
                node.AddAttribute(@"DomyślnaDefinicja", AttributeType.String, @"");

                var wliczany = kalendModule.DefinicjeStref.Contains(akord_wliczany_guid);
                var niewliczany = kalendModule.DefinicjeStref.Contains(akord_niewliczany_guid);

                node.AddAttribute(@"AkordWliczany", AttributeType.String, wliczany ? akord_wliczany_guid.ToString() : "");
                node.AddAttribute(@"AkordNiewliczany", AttributeType.String, niewliczany ? akord_niewliczany_guid.ToString() : "");

                // True only when both zone definitions exist; if either is missing, it stays off.
                node.AddAttribute(@"SynchronizacjaAktywna", AttributeType.Bool, wliczany && niewliczany);

                t.Commit();
            }
            session.Save();
        }

        /// <summary>
        /// Shown only while Config.Enabled returns false for the session.
        /// </summary>
        public static bool IsVisibleInicjacja(Session session)
        {
            return !Config.Enabled(session);
        }
    }
}
