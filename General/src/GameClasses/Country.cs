using System;
using System.Collections.Generic;
using System.Linq;
using General.Utils;

namespace General.GameClasses
{
    /// <summary>
    /// One nation: its id (also its map owner byte and colour/flag index), ruler, territory counts,
    /// neighbours, economy, science, warlords and the AI that plays it. Built on generator threads,
    /// so it creates no UI objects.
    /// </summary>
    public class Country
    {
        public int ID { get; private set; }

        public string Name { get { return genUtils.GetCountryName(ID); } }

        public string RulerName { get; set; }

        public bool IsRuledByAI { get; set; }

        /// <summary>
        /// Derived from KilledBy, which the save keeps, so a loaded game keeps its dead countries dead.
        /// </summary>
        public bool IsDead { get { return KilledBy != 0; } }

        public int TerrQuantity { get; set; }

        public int SeaTerrQuantity { get; set; }

        public int KilledBy { get; set; }

        public int CountriesKilled { get; set; }

        public TimeSpan TimeSpentPlaying { get; set; }

        /// <summary>
        /// Ids of the countries a general can attack (land cells next to ours), never 0 or our own id.
        /// </summary>
        public List<int> Neighbors { get; private set; }

        /// <summary>
        /// Ids of the countries an admiral can attack (their sea cells next to ours).
        /// </summary>
        public List<int> SeaNeighbors { get; private set; }

        /// <summary>
        /// The border list World keeps for this country (the same instance).
        /// </summary>
        public List<TPoint> Border { get; set; }

        public Economy Eco { get; private set; }

        public Science science { get; private set; }

        public List<Warlord> WarLords { get; private set; }

        public CountryAI ai { get; private set; }

        public Country(int id)
        {
            ID = id;
            RulerName = "";
            IsRuledByAI = true;
            TimeSpentPlaying = TimeSpan.Zero;
            Neighbors = new List<int>();
            SeaNeighbors = new List<int>();
            WarLords = new List<Warlord>();
            Eco = new Economy(this);
            science = new Science(this);
            ai = new CountryAI(this);
        }

        /// <summary>
        /// Rebuilds both neighbour lists from the map: every foreign cell 4-adjacent to one of ours.
        /// </summary>
        public void UpdateNeighbors(World w)
        {
            Neighbors.Clear();
            SeaNeighbors.Clear();
            int size = w.size;
            var m = w.matrix;
            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                {
                    if (m[i, j].CurOwner != ID)
                        continue;
                    if (i > 0) AddNeighbor(m[i - 1, j]);
                    if (i < size - 1) AddNeighbor(m[i + 1, j]);
                    if (j > 0) AddNeighbor(m[i, j - 1]);
                    if (j < size - 1) AddNeighbor(m[i, j + 1]);
                }
        }

        void AddNeighbor(PointState p)
        {
            int owner = p.CurOwner;
            if (owner == 0 || owner == ID)
                return;
            var list = p.isSeaPoint ? SeaNeighbors : Neighbors;
            if (!list.Contains(owner))
                list.Add(owner);
        }

        /// <summary>
        /// Old leaders may die at the start of the turn (genUtils.isDead); their units go back to the pools.
        /// </summary>
        public void WarlordsAging()
        {
            foreach (var w in WarLords.Where(w => genUtils.isDead(w.Age)).ToList())
            {
                w.FreeUnits();
                WarLords.Remove(w);
            }
        }

        /// <summary>
        /// Called by Fight once no land is left. Leaders lose their units (this year's remaining
        /// actions become no-ops) and are dismissed; sea cells still owned go back to nobody.
        /// </summary>
        public void Die(Country killer)
        {
            KilledBy = killer.ID;
            foreach (var w in WarLords)
            {
                w.Soldiers = 0;
                w.Ships = 0;
            }
            WarLords.Clear();
            foreach (PointState p in Game.world.matrix)
                if (p.CurOwner == ID)
                {
                    p.CurOwner = 0;
                    p.lastOwner = (byte)ID;
                }
            if (Border != null)
                Border.Clear();
            Neighbors.Clear();
            SeaNeighbors.Clear();
        }
    }
}
