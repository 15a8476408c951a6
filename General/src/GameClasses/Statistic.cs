/*
 * Keeps a per-country history. StartNew builds one Statistic per country slot, and each Collect
 * call appends one sample to each of seventeen series for every country. Series 0 to 7 hold
 * science branch levels and 8 to 16 hold economy and territory figures. Dead countries get zeros,
 * so all series of all countries grow by one entry per Collect call and stay aligned sample by
 * sample.
 */
using System.Collections.Generic;
namespace General.GameClasses
{
    public class StatisticManager
    {
        public int StartYear { get; private set; }
        public List<Statistic> CountryStats;
        public void StartNew(int CountriesNum, int startYear)
        {
            StartYear = startYear;
            // The list holds CountriesNum + 1 entries so that CountryStats[id] works directly for
            // ids 1..CountriesNum; slot 0 is created but Collect never fills it.
            CountryStats = new List<Statistic>(CountriesNum + 1);
            for (int i = 0; i < CountriesNum + 1; i++)
                CountryStats.Add(new Statistic(i));
            // A start year of 0 is replaced by 1 and no sample is taken. Any other year takes a
            // first sample at once, so Game.world must already be set up before this call.
            if (StartYear == 0)
                StartYear = 1;
            else
                Collect();
        }
        public void Collect()
        {
            // Ids run from 1 to Game.world.countriesNum, so that count must not exceed the one
            // passed to StartNew, or indexing CountryStats goes out of range.
            for (int countryId = 1; countryId < Game.world.countriesNum + 1; countryId++)
            {
                // A dead country still gets a zero in every series, so its lists keep the same
                // length as those of living countries.
                if (Game.world.Countries[countryId].IsDead)
                {
                    //Науки
                        CountryStats[ countryId ].UrbanLvlValues.Add(0);
                        CountryStats[ countryId ].DemogrLvlValues.Add(0);
                        CountryStats[ countryId ].AgrarLvlValues.Add(0);
                        CountryStats[ countryId ].FinanLvlValues.Add(0);
                        CountryStats[ countryId ].FishLvlValues.Add(0);
                        CountryStats[ countryId ].WarLvlValues.Add(0);
                        CountryStats[ countryId ].NavyLvlValues.Add(0);
                        CountryStats[ countryId ].ScienceLvlValues.Add(0);
                    //Экономика
                        CountryStats[ countryId ].GrainValues.Add(0);
                        CountryStats[ countryId ].FishValues.Add(0);
                        CountryStats[ countryId ].WaterTerValues.Add(0);
                        CountryStats[ countryId ].TerrytoryValues.Add(0);
                        CountryStats[ countryId ].PeasantsValues.Add(0);
                        CountryStats[ countryId ].SoldiersValues.Add(0);
                        CountryStats[ countryId ].ScientistsValues.Add(0);
                        CountryStats[ countryId ].ShipsValues.Add(0);
                        CountryStats[ countryId ].PopulationValues.Add(0);
                }
                else
                {
                    //Науки
                        CountryStats[ countryId ].UrbanLvlValues.Add(Game.world.Countries[ countryId ].science.PopulationDense.CurLevel);
                        CountryStats[ countryId ].DemogrLvlValues.Add(Game.world.Countries[ countryId ].science.PopGrowth.CurLevel);
                        CountryStats[ countryId ].AgrarLvlValues.Add(Game.world.Countries[ countryId ].science.Agriculture.CurLevel);
                        CountryStats[ countryId ].FinanLvlValues.Add(Game.world.Countries[ countryId ].science.Monetary.CurLevel);
                        CountryStats[ countryId ].FishLvlValues.Add(Game.world.Countries[ countryId ].science.Fishery.CurLevel);
                        CountryStats[ countryId ].WarLvlValues.Add(Game.world.Countries[ countryId ].science.WarTech.CurLevel);
                        CountryStats[ countryId ].NavyLvlValues.Add(Game.world.Countries[ countryId ].science.Navy.CurLevel);
                        CountryStats[ countryId ].ScienceLvlValues.Add(Game.world.Countries[ countryId ].science.Scientific.CurLevel);
                    //Экономика
                        CountryStats[ countryId ].GrainValues.Add(Game.world.Countries[ countryId ].Eco.GrainInc);
                        CountryStats[ countryId ].FishValues.Add(Game.world.Countries[ countryId ].Eco.FishInc);
                        CountryStats[ countryId ].WaterTerValues.Add(Game.world.Countries[ countryId ].SeaTerrQuantity);
                        CountryStats[ countryId ].TerrytoryValues.Add(Game.world.Countries[ countryId ].TerrQuantity);
                        CountryStats[ countryId ].PeasantsValues.Add(Game.world.Countries[ countryId ].Eco.Peasants);
                        CountryStats[ countryId ].SoldiersValues.Add(Game.world.Countries[ countryId ].Eco.Soldiers);
                        CountryStats[ countryId ].ScientistsValues.Add(Game.world.Countries[ countryId ].Eco.Scientists);
                        CountryStats[ countryId ].ShipsValues.Add(Game.world.Countries[ countryId ].Eco.Ships);
                        CountryStats[ countryId ].PopulationValues.Add(Game.world.Countries[ countryId ].Eco.Population);
                }
            }
        }
    }
    public class Statistic
    {
        public int CountryId;
        
        /// <summary>
        /// Holds the seventeen series that the named properties below read by fixed index; those
        /// indices must match the order in which Collect fills them.
        /// </summary>
        public List< List<int> > AllValues;
        //Наука
        public List<int> UrbanLvlValues { get { return AllValues[ 0 ]; } }
        public List<int> DemogrLvlValues { get { return AllValues[ 1 ]; } }
        public List<int> AgrarLvlValues { get { return AllValues[ 2 ]; } }
        public List<int> FinanLvlValues { get { return AllValues[ 3 ]; } }
        public List<int> FishLvlValues { get { return AllValues[ 4 ]; } }
        public List<int> WarLvlValues { get { return AllValues[ 5 ]; } }
        public List<int> NavyLvlValues { get { return AllValues[ 6 ]; } }
        public List<int> ScienceLvlValues { get { return AllValues[ 7 ]; } }
        //Экономика
        public List<int> GrainValues { get { return AllValues[ 8 ]; } }
        public List<int> FishValues { get { return AllValues[ 9 ]; } }
        public List<int> WaterTerValues { get { return AllValues[ 10 ]; } }
        public List<int> TerrytoryValues { get { return AllValues[ 11 ]; } }
        public List<int> PeasantsValues { get { return AllValues[ 12 ]; } }
        public List<int> SoldiersValues { get { return AllValues[ 13 ]; } }
        public List<int> ScientistsValues { get { return AllValues[ 14 ]; } }
        public List<int> ShipsValues { get { return AllValues[ 15 ]; } }
        public List<int> PopulationValues { get { return AllValues[ 16 ]; } }
        
        public Statistic(int countryId)
        {
            CountryId = countryId;
            // Exactly 17 empty lists are created, one per named property. Adding a series means
            // raising this count and adding a property with the next index.
            AllValues = new List< List<int> >(17);
            for (int i = 0; i < 17; i++)
                AllValues.Add(new List<int>());
        }
    }
}
