using System.Linq;
using System.Windows.Media;
using General.LangRes;
using General.Utils;
using PacketTypes.Packets.InGame;

namespace General.GameClasses
{
    /// <summary>
    /// One line of the events list: its country (null for all), its text parts and, for a
    /// fight, the fight's report.
    /// </summary>
    public class GenEvent
    {
        public Country country { get; private set; }
        public string[] Info { get; private set; }
        public FightInfo fightInfo { get; set; }

        public GenEvent(Country c, string[] info, Color color)
        {
            country = c;
            Info = info ?? new string[0];
        }

        /// <summary>
        /// The parts joined; a part that names a text resource (online events send resource ids) is
        /// replaced by that text. A fight with no text is told from its report.
        /// </summary>
        public string Text
        {
            get
            {
                if (Info.Length == 0 && fightInfo != null)
                    return FightText(fightInfo);
                return string.Concat(Info.Select(s => Lang.ResourceManager.GetString(s, Lang.Culture) ?? s));
            }
        }

        static string FightText(FightInfo f)
        {
            string units = f.IsSeaFight ? Lang.Ships_short : Lang.Soldiers_short;
            return genUtils.GetCountryName(f.Attacker) + " - " + genUtils.GetCountryName(f.Defender) + ": "
                   + f.attBeginUnits + " > " + f.attEndUnits + " / " + f.defBeginUnits + " > " + f.defEndUnits
                   + " " + units + ", " + f.TerrCaptured + Lang.sq_mi;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
