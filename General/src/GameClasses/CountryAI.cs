using System;
using System.Collections.Generic;
using System.Linq;
using PacketTypes.Packets.InGame;

namespace General.GameClasses
{
    /// <summary>
    /// The computer player behind Country.ai: keeps its attitude to the other countries and plays a
    /// whole turn with the engine's own methods. Its personality (type) sets what it spends on and how
    /// boldly it attacks; Game.Difficulty (1 tutorial, 2 normal, 3 hard) sets how much it dares to spend.
    /// Built on generator threads, so it creates no UI objects.
    /// </summary>
    public class CountryAI
    {
        readonly Country country;
        readonly Random rand = new Random();
        readonly relations[] rels = new relations[21];

        /// <summary>
        /// Warrior, Scientist or Crazy, never 0: the save stores it as "ruled by AI".
        /// </summary>
        public AItype type { get; set; }

        public CountryAI(Country c)
        {
            country = c;
            type = (AItype)rand.Next(1, 4);
        }

        int Level { get { return Game.Difficulty < 1 ? 2 : Math.Min(Game.Difficulty, 3); } }

        public relations GetRelation(int countryId)
        {
            if (countryId <= 0 || countryId >= rels.Length || rels[countryId] == 0)
                return relations.Normal;
            return rels[countryId];
        }

        /// <summary>
        /// Index into the 15 mood pictures (Angry1..Happy3): the relation picks the row, the type the picture.
        /// </summary>
        public int GetEmoticonId(int countryId)
        {
            return ((int)GetRelation(countryId) - 1) * 3 + Math.Max(0, Math.Min(2, (int)type - 1));
        }

        public void UpdateRels()
        {
            var w = Game.world;
            for (int id = 1; id <= w.countriesNum && id < rels.Length; id++)
            {
                var other = w.Countries[id];
                if (other == null || other == country || other.IsDead)
                {
                    rels[id] = relations.Normal;
                    continue;
                }
                int r = (int)relations.Normal;
                if (other.WarLords.Any(g => g.Action == OrdersType.Attack && g.Target == country.ID))
                    r -= 2;
                if (country.Neighbors.Contains(id) || country.SeaNeighbors.Contains(id))
                    r -= type == AItype.Warrior ? 1 : 0;
                else
                    r += 1;
                if (other.Eco.Population > 2 * country.Eco.Population)
                    r -= 1;
                if (type == AItype.Scientist && other.science.levelSum > country.science.levelSum)
                    r += 1;
                if (type == AItype.Crazy)
                    r += rand.Next(-1, 2);
                rels[id] = (relations)Math.Max(1, Math.Min(5, r));
            }
        }

        /// <summary>
        /// Plays this country's turn: leaders, units, science, then orders. Does not end the turn.
        /// </summary>
        public void DoMove()
        {
            if (country.IsDead)
                return;
            var eco = country.Eco;
            bool sea = HasSea();
            // spending shares of soldiers, scientists and ships
            double[] share;
            if (type == AItype.Warrior) share = new[] { 0.55, 0.25, 0.2 };
            else if (type == AItype.Scientist) share = new[] { 0.25, 0.6, 0.15 };
            else share = new[] { 0.1 + rand.NextDouble(), 0.1 + rand.NextDouble(), 0.1 + rand.NextDouble() };
            if (!sea) share[2] = 0;
            double sum = share.Sum();
            for (int i = 0; i < 3; i++) share[i] /= sum;

            eco.RemoveAllScientists();
            eco.RemoveAllUnits();
            ManageLeaders();
            ManageUnits(share);
            ManageScience(sea);
            GiveOrders();
        }

        bool HasSea()
        {
            if (country.SeaTerrQuantity > 0 || country.SeaNeighbors.Count > 0)
                return true;
            return NeutralSeaNearby();
        }

        bool NeutralSeaNearby()
        {
            if (country.Border == null)
                return false;
            var m = Game.world.matrix;
            int size = Game.world.size;
            foreach (var p in country.Border)
            {
                if (p.x > 0 && FreeSea(m[p.x - 1, p.y])) return true;
                if (p.x < size - 1 && FreeSea(m[p.x + 1, p.y])) return true;
                if (p.y > 0 && FreeSea(m[p.x, p.y - 1])) return true;
                if (p.y < size - 1 && FreeSea(m[p.x, p.y + 1])) return true;
            }
            return false;
        }

        static bool FreeSea(PointState p)
        {
            return p.isSeaPoint && p.CurOwner == 0;
        }

        void ManageLeaders()
        {
            var eco = country.Eco;
            foreach (var old in country.WarLords.Where(g => g.Age >= 70).ToList())
                eco.FireWarlord(old);

            int wantGenerals = (type == AItype.Scientist || Level == 1) ? 1 : 2;
            int age = 35;
            if (eco.Soldiers > 0 && country.WarLords.Count(g => g.Type == GenType.General) < wantGenerals)
                BuyLeader(GenType.General, age);
            if (eco.Ships > 0 && !country.WarLords.Any(g => g.Type == GenType.Admiral))
                BuyLeader(GenType.Admiral, age);
        }

        void BuyLeader(GenType kind, int age)
        {
            // skill = speed = x costs about scale * 5000 * 6x / age (genUtils.CalculateWarlordCost)
            double scale = 0.01 * Game.world.size;
            scale *= scale;
            // the first leader of a kind may take all the money: units without one do nothing
            double budget = country.Eco.Money * (country.WarLords.Any(g => g.Type == kind) ? 0.2 + 0.1 * Level : 1);
            int x = (int)(budget * age / (scale * 30000));
            if (x < 1)
                return;
            country.Eco.BuyWarLord(age, Math.Min(x, 30), Math.Min(x, 100), kind);
        }

        void ManageUnits(double[] share)
        {
            var eco = country.Eco;
            // the wage bill may take this part of the income and a tenth of the savings
            double cap = eco.MoneyInc * (0.25 + 0.15 * Level) + eco.Money / 10.0;
            int sol = (int)Math.Pow(cap * share[0], 1 / 1.8);
            int sci = (int)Math.Pow(cap * share[1], 1 / 1.6);
            int ships = (int)(Math.Pow(cap * share[2], 1 / 1.5) / 15);

            // when the wages outgrow the income, what it no longer pays for goes back to the fields
            // (all units are free at this point)
            if (eco.Balance < 0)
            {
                if (eco.Soldiers > sol) eco.FireSoldiers(Math.Min(eco.FreeSoldiers, eco.Soldiers - sol));
                if (eco.Scientists > sci) eco.FireScientists(Math.Min(eco.FreeScientists, eco.Scientists - sci));
                if (eco.Ships > ships) eco.SellShips(Math.Min(eco.FreeShips, eco.Ships - ships));
            }

            // keep enough peasants to work most of the land
            double needed = Math.Max(country.TerrQuantity / country.science.Agriculture.Coeff,
                                     country.SeaTerrQuantity / country.science.Fishery.Coeff);
            int spare = eco.Peasants - Math.Max(1, (int)(needed * (1.0 - 0.1 * Level)));
            double money = eco.Money;

            int n = Math.Min(Math.Min(sol - eco.Soldiers, (int)(money * share[0] / 100)), spare);
            if (n > 0 && eco.HireSoldiers(n) > 0) spare -= n;
            n = Math.Min(Math.Min(sci - eco.Scientists, (int)(money * share[1] / 100)), spare);
            if (n > 0 && eco.HireScientists(n) > 0) spare -= n;
            n = Math.Min(Math.Min(ships - eco.Ships, (int)(money * share[2] / 1500)), spare / 10);
            if (n > 0) eco.BuyShips(n);
        }

        void ManageScience(bool sea)
        {
            var s = country.science;
            var weight = new Dictionary<ScienceBranch, double>();
            if (type == AItype.Crazy)
                foreach (var br in s.branches) weight[br] = 1 + rand.Next(3);
            else
            {
                bool warrior = type == AItype.Warrior;
                weight[s.WarTech] = warrior ? 3 : 1;
                weight[s.Navy] = warrior ? 2 : 1;
                weight[s.Scientific] = warrior ? 1 : 3;
                weight[s.Monetary] = 2;
                weight[s.Agriculture] = 2;
                weight[s.PopulationDense] = warrior ? 1 : 2;
                weight[s.PopGrowth] = 1;
                weight[s.Fishery] = 1;
            }
            if (!sea) weight[s.Navy] = 0;
            if (country.SeaTerrQuantity == 0) weight[s.Fishery] = 0;

            // cheapest weighted level first; each gets what it needs to level up this year
            var order = s.branches.Where(br => weight[br] > 0)
                                  .OrderBy(br => br.NeedMen / weight[br]).ToList();
            foreach (var br in order)
            {
                if (country.Eco.FreeScientists == 0)
                    break;
                country.Eco.OneYearScientistToBranch(br);
            }
            if (order.Count > 0)
                country.Eco.MaxScientistToBranch(order[0]);
        }

        void GiveOrders()
        {
            var w = Game.world;
            bool threatened = w.Countries.Any(c => c != null && c != country && !c.IsDead &&
                c.WarLords.Any(g => g.Action == OrdersType.Attack && g.Target == country.ID));
            // how much stronger than the enemy it wants to be before attacking
            double ratio = type == AItype.Warrior ? 1.2 : type == AItype.Scientist ? 2 : 0.8;
            ratio *= Level == 1 ? 1.5 : Level == 3 ? 0.8 : 1;

            foreach (var kind in new[] { GenType.General, GenType.Admiral })
            {
                var leaders = country.WarLords.Where(g => g.Type == kind)
                                     .OrderByDescending(g => g.Skill + g.Morale).ToList();
                if (leaders.Count == 0)
                    continue;
                bool land = kind == GenType.General;
                int ours = land ? country.Eco.FreeSoldiers : country.Eco.FreeShips;
                int target = ChooseTarget(land ? country.Neighbors : country.SeaNeighbors, land, ours, ratio);

                for (int i = 0; i < leaders.Count; i++)
                {
                    var g = leaders[i];
                    if (g.Morale < 25 && !(i == 0 && threatened && ours > 0))
                        SetOrder(g, OrdersType.Rest, 0);
                    else if (i == 0 && target != 0 && g.Morale >= 40)
                    {
                        SetOrder(g, OrdersType.Attack, target);
                        // keep half at home when someone else holds the defence
                        g.GetUnits(leaders.Count > 1 && threatened ? ours / 2 : ours);
                    }
                    else if (i == 0 && !land && !threatened && NeutralSeaNearby())
                        SetOrder(g, OrdersType.Explore, 0);
                    else if (i <= 1)
                        SetOrder(g, OrdersType.Defend, country.ID);
                    else
                        SetOrder(g, g.Skill < 60 && g.Morale >= 50 ? OrdersType.Study : OrdersType.Rest, 0);
                }
            }
        }

        int ChooseTarget(List<int> candidates, bool land, int ours, double ratio)
        {
            int best = 0;
            double bestScore = double.MaxValue;
            foreach (int id in candidates)
            {
                var c = Game.world.Countries[id];
                if (c == null || c.IsDead)
                    continue;
                int theirs = land ? c.Eco.Soldiers : c.Eco.Ships;
                if (ours < 1 || ours < theirs * ratio)
                    continue;
                double score = theirs * (int)GetRelation(id);
                if (score < bestScore)
                {
                    bestScore = score;
                    best = id;
                }
            }
            return best;
        }

        /// <summary>
        /// Sets an order as the warlords page does: Rest and Study free the units, Defend and
        /// Explore take all free ones, Attack gets its units from the caller.
        /// </summary>
        static void SetOrder(Warlord g, OrdersType order, int target)
        {
            g.Target = target;
            g.Action = order;
            if (order == OrdersType.Rest || order == OrdersType.Study)
                g.FreeUnits();
            else if (order != OrdersType.Attack)
                g.GetAllUnits();
        }
    }
}
