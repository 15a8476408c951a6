/*
 * Keeps one nation's money and free unit pools, and derives its yearly figures from the owning
 * Country's territory, science coefficients, warlords and research branches. Almost every figure
 * is computed when read, so Population, incomes, expenses and Balance change as soon as peasants,
 * free pools, branch staff or warlords change. CalculateYear runs once per turn: it clears
 * negative money, adds peasant growth, dismisses units until the treasury can cover a negative
 * balance, applies the balance and logs the results through EventManager. The hire, fire,
 * assignment and warlord methods move people between peasants, free pools, research branches and
 * warlords, and charge or refund money as they go.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using General.Utils;
using System.ComponentModel;
using General.LangRes;
using System.Windows.Media;
using PacketTypes.Packets.InGame;
using General.OnlineGameClasses;

namespace General.GameClasses
{
    public class Economy : INotifyPropertyChanged
    {
        /// <summary>
        /// Owning nation, set by the constructor. Territory, science coefficients, warlords and
        /// branches are all read through it, so every derived property depends on it.
        /// </summary>
        Country country;

        #region members

        /// <summary>
        /// Treasury. CalculateYear adds the yearly balance through the Money setter, so bound
        /// displays are told.
        /// </summary>
        long _money;
        /// <summary>
        /// Units hired but not yet assigned to a research branch or warlord. Only these can be
        /// fired or sold, and they are the first to go when wages cannot be paid.
        /// </summary>
        int _freeScientists;
        int _freeSoldiers;
        int _freeShips;

#endregion

        #region properties

        public event PropertyChangedEventHandler PropertyChanged;

        public int Population
        {
            get
            {
                // Each ship counts as ten people, matching the ten peasants that BuyShips takes
                // and SellShips returns per ship.
                return Peasants + Scientists + Soldiers + Ships*10;
            }
        }

        public int Peasants { get; set; }

        public int MaxPopulation
        {
            get
            {
                // Territory times the density coefficient, truncated. Peasant growth in
                // CalculateYear stops at this cap.
                return (int)(country.TerrQuantity * country.science.PopulationDense.Coeff);
            }
        }

        public int Scientists
        {
            get { return FreeScientists + country.science.branches.Sum(br => br.BusyMen); }
        }

        public int Soldiers
        {
            get
            {
                return _freeSoldiers + country.WarLords.Where(gen => gen.Type == GenType.General)
                    .Sum(gen => gen.Soldiers);
            }
        }

        public int Ships
        {
            get
            {
                return _freeShips + country.WarLords.Where(gen => gen.Type == GenType.Admiral)
                    .Sum(gen => gen.Ships);
            }
        }

        public int MoneyInc
        {
            get {
                // Both harvests use the same Monetary coefficient and are truncated once at the
                // end. For example, grain 60 and fish 25 at coefficient 1.5 give (int)127.5 = 127.
                return (int) (GrainInc*country.science.Monetary.Coeff + FishInc*country.science.Monetary.Coeff);
            }
        }

        public int GrainInc
        { 
            // The coefficient is applied twice: peasants times it is the worked land, capped by
            // territory, and that times it again is the yield. For example, 50 territory, 100
            // peasants and coefficient 1.2 give min(50, 120) * 1.2 = 60.
            get {return (int)(Math.Min(country.TerrQuantity, country.Eco.Peasants*country.science.Agriculture.Coeff)
                *country.science.Agriculture.Coeff); }
        }
        public int FishInc
        {
            get
            {
                // Same formula as grain, capped by sea territory instead, so a nation with zero
                // sea territory catches nothing.
                return (int)(Math.Min(country.SeaTerrQuantity, country.Eco.Peasants * country.science.Fishery.Coeff)
                    * country.science.Fishery.Coeff);
            }
        }

        public int PeopleInc
        {
            get
            {
                // One percent of population, scaled by PopGrowth, but never below one person. For
                // example, 500 people at coefficient 2 give 10.
                int inc = (int)(Math.Max(country.Eco.Population * 0.01 * country.science.PopGrowth.Coeff, 1)); // growth

                // Clipped to the room left under MaxPopulation, so 10 becomes 4 if only 4 places
                // remain. Over the cap the difference is negative, so the result is then set to
                // zero.
                int resInc = Math.Min(inc, MaxPopulation - Population); // limit on res

                if (resInc < 0) resInc = 0;

                return resInc;
            }
        }

        public int Balance
        {
            get
            {
                // Negative when wages exceed income. CalculateYear dismisses units until money can
                // cover this shortfall.
                return MoneyInc - ScienceExp - ArmyExp - FleetExp;
            }
        }

        public int ScienceExp
        {
            // Wages rise faster than headcount because of the exponents 1.6, 1.8 and 1.5. For
            // example, 100 soldiers cost (int)100^1.8 = 3981 a year.
            get { return (int)(Math.Pow(country.Eco.Scientists, 1.6)); }
        }

        public int ArmyExp
        {
            get { return (int)(Math.Pow(country.Eco.Soldiers, 1.8)); }
        }

        public int FleetExp
        {
            get
            {
                // Each ship is priced as fifteen men before the exponent, so 10 ships cost
                // (int)150^1.5 = 1837.
                return (int)(Math.Pow(country.Eco.Ships*15, 1.5));
            }
        }

        public long Money
        {
            get { return _money; }

            set { _money = value;
                    OnPropertyChanged("Money");
            }
        }

        public string Bucks
        {
            get
            {
                // Display text only; it raises no change notification of its own.
                return '$' + _money.ToString(); 
            }
        }
        public int FreeScientists
        {
            get { return _freeScientists; }
            set { _freeScientists = value; OnPropertyChanged("FreeScientists"); }
        }
        public int FreeSoldiers
        {
            get { return _freeSoldiers; }
            set { _freeSoldiers = value; OnPropertyChanged("FreeSoldiers"); }
        }
        public int FreeShips
        {
            get { return _freeShips; }
            set { _freeShips = value; OnPropertyChanged("FreeShips"); }
        }

        #endregion
        void OnPropertyChanged(string info)
        {
            // Copying the handler to a local keeps a subscriber that leaves between the null check
            // and the call from causing a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(info));
        }
        public Economy(Country c)
        {
            country = c;

        }
        /// <summary>
        /// The order of steps matters: growth is added before wages are settled, and the log lines
        /// report figures taken after the dismissals.
        /// </summary>
        public void CalculateYear(int terDelta)
        {
            #region error correct
            // Clearing debt first means a turn with a non-negative balance never triggers
            // dismissals.
            if (Money < 0)
                Money = 0;
            #endregion

            #region peasant growth

            // Growth happens only while below the cap; PeopleInc itself clips growth to the
            // remaining room.
            if (Population < MaxPopulation)
            {
                int grown = PeopleInc;
                Peasants += grown;
                EventManager.Add(country, String.Format(Lang.Pop_Grown, grown + " " + Lang.People), Colors.Blue);
            }
            else EventManager.Add(country, Lang.Pop_Limit, Colors.Red);

            #endregion

            #region salary problems

            int exSold = 0; // errors : problems with money
            int exSci = 0;
            int exShips = 0;
            int exPir = 0;

            // Loops while money plus balance would still be negative. Each pass removes one paid
            // unit and re-reads Balance, since wages drop and ship sales add money.
            while (_money < -Balance)
            {
                // Dismissal order is free ships first, then free soldiers, then free scientists.
                // Sold ships refund 500 and return ten peasants, but dismissed soldiers and
                // scientists leave the population entirely.
                if (FreeShips > 0)
                {
                    SellShips(1);
                    exShips++;
                    continue;
                }

                if (FreeSoldiers > 0)
                {
                    FreeSoldiers -= 1;
                    exSold++;
                    continue;
                }

                if (FreeScientists > 0)
                {
                    FreeScientists -= 1;
                    exSci++;
                    continue;
                }

                // Once the free pools are empty, one unit is taken from the first warlord that has
                // any. A sea warlord's loss is counted as a pirate ship, any other as a deserted
                // soldier.
                foreach (Warlord warlord in country.WarLords.Where(warlord => warlord.Units > 0))
                {
                    warlord.Units -= 1;

                    if (warlord.Type == GenType.Admiral)
                    {
                        exPir++;
                        break;
                    } 
                        
                    exSold++;
                    break;
                }

                // Re-checks before touching research, so a warlord dismissal that closed the gap
                // costs no branch scientist.
                if (_money >= -Balance)
                    continue;

                // Last resort: one scientist is taken from the first branch that has staff.
                foreach (
                    ScienceBranch branch in
                        country.science.branches.Where(branch => branch.BusyMen > 0))
                {
                    branch.BusyMen -= 1;
                    exSci++;
                    break;
                }
            }
            #endregion
            // Once the loop ends, money plus balance is non-negative, so the treasury never ends
            // the year in debt.
            Money += Balance;

            #region actions track

            // The logged amounts are priced and truncated per crop, separately from MoneyInc's
            // single truncation.
            EventManager.Add(country, String.Format(Lang.Peasants_Grown, GrainInc + Lang.Tons_Grain + Lang.Worth + (int)(GrainInc * country.science.Monetary.Coeff)), Colors.Green);

            if (FishInc > 0)
                EventManager.Add(country, String.Format(Lang.Peasants_Caught, FishInc + Lang.Tons_Fish + Lang.Worth + (int)(FishInc * country.science.Monetary.Coeff)), Colors.Green);

            if (ScienceExp > 0)
                EventManager.Add(country, Lang.You_Have_Paid + ScienceExp + Lang.To_Sci, Colors.Yellow);

            if (ArmyExp > 0)
                EventManager.Add(country, Lang.You_Have_Paid + ArmyExp + Lang.To_Sol, Colors.Yellow);

            if (FleetExp > 0)
                EventManager.Add(country, Lang.You_Have_Paid + FleetExp + Lang.To_Ships, Colors.Yellow);

            // Dismissal counts are logged only when they are non-zero.
            if (exSold > 0)
                EventManager.Add(country, Lang.No_Wage + exSold + Lang.Soldiers_Deserted, Colors.Red);

            if (exSci > 0)
                EventManager.Add(country, Lang.No_Wage + exSci + Lang.Scientists_Died, Colors.Red);

            if (exShips > 0)
                EventManager.Add(country, Lang.No_Money_For_Ships + exShips + Lang.Ships_Sold, Colors.Red);

            if (exPir > 0)
                EventManager.Add(country, String.Format(Lang.No_Wage + Lang.Become_Pirate, exPir + " " + Lang.Ships_short), Colors.Red);

            #endregion
        }

        #region hire/buy/fire/sell

        /// <summary>
        /// Costs 100 per soldier, and at least one peasant must remain, so 5 soldiers need 500
        /// money and 6 peasants. Returns the amount spent, or 0 when refused.
        /// </summary>
        public int HireSoldiers(int x)
        {
            if (Money < x*100 || Peasants <= x || x <= 0) return 0;

            Peasants -= x;
            FreeSoldiers += x;
            Money -= x*100;

            return x*100;
        }
        /// <summary>
        /// Same price and rules as HireSoldiers.
        /// </summary>
        public int HireScientists(int x)
        {
            if (Money < x*100 || Peasants <= x || x <= 0) return 0;

            Peasants -= x;
            FreeScientists += x;
            Money -= x*100;

            return x*100;
        }
        /// <summary>
        /// Each ship costs 1500 and ten peasants, with at least one peasant left over, so 2 ships
        /// need 3000 money and 21 peasants. Returns the amount spent, or 0 when refused.
        /// </summary>
        public int BuyShips(int x)
        {
            if (Money < x*1500 || Peasants <= x*10 || x <= 0) return 0;

            Peasants -= (x*10);
            FreeShips += x;
            Money -= (x*1500);

            return x*1500;
        }
        /// <summary>
        /// Only free soldiers can be fired; they rejoin the peasants with no refund. Returns false,
        /// changing nothing, when too few are free.
        /// </summary>
        public bool FireSoldiers(int x)
        {
            if (_freeSoldiers < x) return false;

            FreeSoldiers -= x;
            Peasants += x;

            return true;
        }
        public bool FireScientists(int x)
        {
            if (_freeScientists < x) return false;

            FreeScientists -= x;
            Peasants += x;

            return true;
        }
        /// <summary>
        /// Refunds 500 per ship, a third of its price, and returns its ten crew to the peasants.
        /// CalculateYear also calls this when wages cannot be paid.
        /// </summary>
        public bool SellShips(int x)
        {
            if (_freeShips < x) return false;

            FreeShips -= x;
            Peasants += (x*10);
            Money += (x*500);

            return true;
        }

        #endregion

        #region manage scientists

        public void MaxScientistToBranch(ScienceBranch br)
        {
            br.BusyMen += _freeScientists;
            FreeScientists = 0;
        }

        /// <summary>
        /// A positive dif moves free scientists into the branch, and a negative dif moves staff
        /// back. Both directions clamp to what is available: with 3 free, dif 5 moves 3; with 10
        /// busy, dif -12 returns 10.
        /// </summary>
        public void DifScientistToBranch(ScienceBranch br, int dif)
        {
            if (dif > _freeScientists)
            {
                br.BusyMen += _freeScientists;
                FreeScientists = 0;
                return;
            }

            if (-dif > br.BusyMen)
            {
                FreeScientists += br.BusyMen;
                br.BusyMen = 0;
                return;
            }

            br.BusyMen += dif;
            FreeScientists -= dif;
        }

        /// <summary>
        /// Recalls the branch's staff, then assigns exactly NeedMen if the free pool allows,
        /// otherwise every free scientist. For example, 4 busy, 2 free and NeedMen 5 leave 5 busy
        /// and 1 free.
        /// </summary>
        public void OneYearScientistToBranch(ScienceBranch br)
        {
            FreeScientists += br.BusyMen;
            br.BusyMen = 0;

            if (br.NeedMen <= 0)
                return;

            if (_freeScientists >= br.NeedMen)
            {
                int count = br.NeedMen;

                FreeScientists -= count;
                br.BusyMen += count;

                return;
            }

            br.BusyMen += _freeScientists;
            FreeScientists = 0;
        }

        public void MinScientistToBranch(ScienceBranch br)
        {
            FreeScientists += br.BusyMen;
            br.BusyMen = 0;
        }

        public void RemoveAllUnits()
        {
            foreach (Warlord gen in country.WarLords)
                gen.FreeUnits();
        }

        /// <summary>
        /// Returns every branch's staff to the free pool, so the Scientists total, and therefore
        /// its wages, is unchanged.
        /// </summary>
        public void RemoveAllScientists()
        {
            foreach (ScienceBranch br in country.science.branches)
            {
                FreeScientists += br.BusyMen;
                br.BusyMen = 0;
            }
        }

        #endregion
        #region manage generals

        /// <summary>
        /// The warlord's soldiers and ships move to the free pools before he is removed. They stay
        /// on the payroll as free units, and the warlord leaves holding none.
        /// </summary>
        public void FireWarlord(Warlord g)
        {
            FreeSoldiers += g.Soldiers;
            FreeShips += g.Ships;

            g.Soldiers = 0;
            g.Ships = 0;

            ActionTracker.TrackWlFire(g);
            country.WarLords.Remove(g);
        }

        /// <summary>
        /// Rejects out-of-range traits (age 15–60, skill 1–30, speed 1–100) or too little money
        /// before charging the genUtils cost. The default name AIgen is replaced with a random
        /// general name. Returns whether the warlord was bought.
        /// </summary>
        public bool BuyWarLord(int age, int skill, int speed, GenType type, string name = "AIgen")
        {
            if (age < 15 || age > 60) { return false; }
            if (skill < 1 || skill > 30) { return false; }
            if (speed < 1 || speed > 100) { return false; }

            if (Money < genUtils.CalculateWarlordCost(age, skill, speed)) { return false; }

            if (name == "AIgen")
                name = genUtils.GetRandomGeneralName();

            Money -= genUtils.CalculateWarlordCost(age, skill, speed);
            var wl = new Warlord(country) { Age = age, Skill = skill, Speed = speed, Type = type, Name = name };

            ActionTracker.TrackWlBought(wl);
            country.WarLords.Add(wl);

            return true;
        }
#endregion
    }
}
