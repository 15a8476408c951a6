/*
 * Wraps a FightInfo for display and passes its fields through unchanged. The only exception is the
 * two country indexes, which are turned into Country objects from the world held by
 * GameClasses.Game.
 */
using PacketTypes.Packets.InGame;

namespace General.Utils
{
    public class ExtendedFightInfo
    {
        private readonly FightInfo fi;
        public ExtendedFightInfo(FightInfo fightData)
        {
            fi = fightData;
        }

        public bool IsSeaFight { get { return fi.IsSeaFight; } }
        /// <summary>
        /// The country is looked up on every read, so it reflects the current Game.world.
        /// </summary>
        public GameClasses.Country Attacker { get { return GameClasses.Game.world.Countries[fi.Attacker]; } }
        public GameClasses.Country Defender { get { return GameClasses.Game.world.Countries[fi.Defender]; } }

        public int attBeginUnits { get { return fi.attBeginUnits; } }
        public int attEndUnits { get { return fi.attEndUnits; } }
        public int defBeginUnits { get { return fi.defBeginUnits; } }
        public int defEndUnits { get { return fi.defEndUnits; } }
        public int TerrCaptured { get { return fi.TerrCaptured; } }

    }
}
