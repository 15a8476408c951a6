/*
 * Resolves one attack by a Warlord against a country. Calculate checks its preconditions and takes
 * a morale point, then sends land or sea attacks through PrepareFight. PrepareFight picks a
 * defending warlord, records a FightInfo with EventManager and runs up to ten rounds of DoFight
 * and Clash. After that it either attacks again, when another defender remains, or captures
 * territory. After a land attack, a defender with no land points left is destroyed. Destroyed
 * human-ruled countries are queued in the static _corpses list and announced through Kill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using General.GameClasses;
using General.LangRes;
using PacketTypes.Packets.InGame;

namespace General.Utils
{
    public static class Fight
    {
        /// <summary>
        /// Holds destroyed countries that were not AI-ruled. Calculate fills it and the corpse
        /// getter drains it one entry at a time, oldest first.
        /// </summary>
        private static List<Country> _corpses = new List<Country>();

        public static event KillEventHandler Kill;

        private static void OnKill(Country killer, Country dead)
        {
            if (Kill != null)
                Kill(killer, dead);
        }

        /// <summary>
        /// Each read removes the country it returns, so two reads give two different countries, or
        /// null once the list is empty.
        /// </summary>
        public static Country corpse
        {
            get
            {
                if (_corpses.Count == 0)
                    return null;

                var dead = _corpses.First();
                _corpses.Remove(dead);
                return dead;
            }
        }

        public static void Calculate(Warlord attacker, Country defender)
        {
            // The same check stops the recursive retry from PrepareFight once the attacker has no
            // units or the defender has died.
            if (defender.IsDead || attacker.Units == 0 || attacker.country.IsDead)
                return;

            // Each call costs one morale point, and that includes each recursive retry.
            attacker.Morale -= 1;
            if (attacker.Type == GenType.General)
            {
                OnLand(attacker, defender);
            }
            else
            {
                // Sea fights return here, so a naval attack never reaches the check for a
                // destroyed country.
                OnWater(attacker, defender);
                return;
            }

            // The country is destroyed only if no border point is land and a full scan of the
            // world matrix finds no land point it still owns.
            if (defender.IsDead || defender.Border.Any(p => !Game.world.matrix[p.x, p.y].isSeaPoint))
                return;

            foreach (PointState point in Game.world.matrix)
            {
                if (point.CurOwner == defender.ID && !point.isSeaPoint)
                    return;
            }

            attacker.country.CountriesKilled++;
            EventManager.Add(Lang.State + " " + defender.Name + Lang.Is_Destroyed);
            defender.Die(attacker.country);
            // Only countries that are not AI-ruled are queued and reported through Kill.
            if (!defender.IsRuledByAI)
            {
                _corpses.Add(defender);
                OnKill(attacker.country, defender);
            }
        }

        private static void OnLand(Warlord attacker, Country defender)
        {
            PrepareFight(attacker, defender, false);
        }

        private static void OnWater(Warlord attacker, Country defender)
        {
            PrepareFight(attacker, defender, true);
        }

        private static void PrepareFight(Warlord attacker, Country defender, bool OnSea)
        {
            // defWarlord can be null. In that case the defender starts with 0 units and no rounds
            // are fought.
            var defWarlord = ChooseDefender(attacker.country, defender, OnSea);
            var info = new FightInfo
            {
                IsSeaFight = OnSea,
                Attacker = attacker.country.ID,
                Defender = defender.ID,
                attBeginUnits = attacker.Units,
                defBeginUnits = defWarlord != null ? defWarlord.Units : 0,
                TerrCaptured = 0
            };
            // The FightInfo is added before the fight, and its end-unit fields are filled in
            // afterward on this same object.
            EventManager.Add(info);

            if (defWarlord != null)
                DoFight(defWarlord, attacker);

            info.attEndUnits = attacker.Units;
            if (defWarlord != null)
                info.defEndUnits = defWarlord.Units;

            if (info.defEndUnits > 0)
                return;

            // If the attacker survives and another defender is available, Calculate starts a new
            // fight with a new FightInfo and one more morale point lost. Otherwise TakeArea runs
            // and its result is stored in TerrCaptured.
            if (attacker.Units > 0 && ChooseDefender(attacker.country, defender, OnSea) != null)
            {
                Calculate(attacker, defender);
                return;
            }

            info.TerrCaptured = Game.world.TakeArea(attacker.country.ID, attacker.Target, attacker.CaptureSquare, OnSea);
        }

        /// <summary>
        /// g1 deals damage to g2. WarTech is used for Generals and Navy for others, with the
        /// difference clamped to ±0.9. Example: 100 units, tech difference 0, Morale 10, Skill 0
        /// gives Ceiling(10*0.20)=2 losses against an attacking g2, and Round(10*0.13)=1 against a
        /// defending one.
        /// </summary>
        private static void Clash(Warlord g1, Warlord g2)
        {
            double techDiff;
            if (g1.Type == GenType.General)
                techDiff = g1.country.science.WarTech.Coeff - g2.country.science.WarTech.Coeff;
            else
                techDiff = g1.country.science.Navy.Coeff - g2.country.science.Navy.Coeff;

            if (techDiff > 0.9)
                techDiff = 0.9;
            if (techDiff < -0.9)
                techDiff = -0.9;

            if (g2.Action == OrdersType.Defend)
            {
                g2.Units -= (int)Math.Round(g1.Units * 0.1 * (1 + techDiff) * (0.03 + g1.Morale * 0.01) * (1 + g1.Skill * 0.01));
                return;
            }
            g2.Units -= (int)Math.Ceiling(g1.Units * 0.1 * (1 + techDiff) * (0.1 + g1.Morale * 0.01) * (1 + g1.Skill * 0.01));
        }

        /// <summary>
        /// A defender on Defend orders strikes first; otherwise the faster attacker strikes first,
        /// and ties go to the defender. Order matters because the second side strikes back with
        /// units already reduced.
        /// </summary>
        private static void DoFight(Warlord defWarlord, Warlord attWarlord)
        {
            Warlord first, second;
            if (defWarlord.Action == OrdersType.Defend)
            {
                first = defWarlord;
                second = attWarlord;
            }
            else if (attWarlord.Speed > defWarlord.Speed)
            {
                first = attWarlord;
                second = defWarlord;
            }
            else
            {
                first = defWarlord;
                second = attWarlord;
            }

            // Runs up to 10 rounds, and only the attacker reaching 0 units ends it early. Each
            // round costs the attacker 1 morale and the defender 2, and both gain 1 skill.
            for (int round = 0; round < 10; round++)
            {
                attWarlord.Morale -= 1;
                if (attWarlord.Units == 0)
                    return;
                defWarlord.Morale -= 2;
                Clash(first, second);
                Clash(second, first);
                defWarlord.Skill += 1;
                attWarlord.Skill += 1;
            }
        }

        private static Warlord ChooseDefender(Country country, Country defender, bool onSea)
        {
            if (!onSea)
                return ChooseDefenderGeneral(country, defender);
            return ChooseDefenderAdmiral(country, defender);
        }

        /// <summary>
        /// Prefers a General that is counter-attacking this attacker's country. Otherwise it takes
        /// the first defending General, and in both cases the warlord needs Soldiers above 0.
        /// </summary>
        private static Warlord ChooseDefenderGeneral(Country att, Country def)
        {
            foreach (var warLord in def.WarLords.Where(wl => wl.Type == GenType.General))
            {
                if (warLord.Action == OrdersType.Attack && warLord.Target == att.ID && warLord.Soldiers > 0)
                    return warLord;
            }
            return def.WarLords.FirstOrDefault(warLord => warLord.Type == GenType.General && warLord.Action == OrdersType.Defend && warLord.Soldiers > 0);
        }

        /// <summary>
        /// Works like the General choice, but for Admirals, and tests Ships instead of Soldiers.
        /// </summary>
        private static Warlord ChooseDefenderAdmiral(Country att, Country def)
        {
            foreach (var warLord in def.WarLords)
            {
                if (warLord.Type == GenType.Admiral && warLord.Action == OrdersType.Attack && warLord.Target == att.ID && warLord.Ships > 0)
                    return warLord;
            }
            return def.WarLords.FirstOrDefault(warLord => warLord.Type == GenType.Admiral && warLord.Action == OrdersType.Defend && warLord.Ships > 0);
        }
    }
}
