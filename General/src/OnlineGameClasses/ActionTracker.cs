/*
 * Accumulates the purchases and dismissals the player makes during one turn, in static state
 * shared by the whole program. The Track methods grow the counters and lists, the turn's actions
 * read them when they are sent, and Reset empties them at each new turn.
 */
using System.Collections.Generic;
using General.GameClasses;
using PacketTypes.Packets.InGame;
using System.Windows.Controls;

namespace General.OnlineGameClasses
{
    public static class ActionTracker
    {
        public static int ScientistsBought { get; private set; }
        public static int SoldiersBought { get; private set; }
        public static int ShipsBought { get; private set; }
        public static List<Warlord> BoughtGensList = new List<Warlord>();
        public static List<Warlord> FiredGensList = new List<Warlord>();

        /// <summary>
        /// Zeroes the three counters and empties both lists; StartTurn calls it for each turn, so
        /// totals never carry over from one turn to the next.
        /// </summary>
        public static void Reset()
        {
            ShipsBought = SoldiersBought = ScientistsBought = 0;
            BoughtGensList.Clear();
            FiredGensList.Clear();
        }

        public static void TrackWlBought(Warlord wl)
        {
            BoughtGensList.Add(wl);
        }

        public static void TrackWlFire(Warlord warlord)
        {
            FiredGensList.Add(warlord);
        }

        public static void TrackSci(int x)
        {
            ScientistsBought += x;
        }

        public static void TrackSol(int x)
        {
            SoldiersBought += x;
        }

        public static void TrackShip(int x)
        {
            ShipsBought += x;
        }
    }
}
