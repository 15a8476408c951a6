using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using PacketTypes.Packets.InGame;

namespace General.GameClasses
{
    /// <summary>
    /// The year's log: what happened to each country, to all, and the fights. Cleared at the start of
    /// every year, so the players read during their turns what the last year brought.
    /// </summary>
    public static class EventManager
    {
        static readonly List<GenEvent> events = new List<GenEvent>();

        public static void Add(Country c, string text)
        {
            Add(c, text, Colors.White);
        }

        public static void Add(Country c, string text, Color color)
        {
            events.Add(new GenEvent(c, new[] { text }, color));
        }

        /// <summary>
        /// An event every country sees.
        /// </summary>
        public static void Add(string text)
        {
            events.Add(new GenEvent(null, new[] { text }, Colors.White));
        }

        /// <summary>
        /// A fight, seen by the attacker and the defender. Fight fills in the results after adding, so
        /// the text is made when read.
        /// </summary>
        public static void Add(FightInfo info)
        {
            events.Add(new GenEvent(null, new string[0], Color.FromArgb(255, 255, 165, 0)) { fightInfo = info });
        }

        public static void clear()
        {
            events.Clear();
        }

        public static List<GenEvent> getEventsForCountry(Country c)
        {
            return events.Where(e => e.fightInfo != null
                                         ? e.fightInfo.Attacker == c.ID || e.fightInfo.Defender == c.ID
                                         : e.country == null || e.country == c).ToList();
        }
    }
}
