/*
 * Sets up one country's research state: eight ScienceBranch objects, each created with a localized
 * label, collected into branches, and given a starting Coeff and CoeffGrowth. levelSum and
 * sciPotential are read back from those branches.
 */
using System.Collections.Generic;
using System.Linq;
using General.LangRes;

namespace General.GameClasses
{
    public class Science
    {
        public ScienceBranch PopulationDense;
        public ScienceBranch Monetary;
        public ScienceBranch PopGrowth;
        public ScienceBranch WarTech;
        public ScienceBranch Agriculture;
        public ScienceBranch Scientific;
        public ScienceBranch Fishery;
        public ScienceBranch Navy;

        public Country country { get; private set; }

        /// <summary>
        /// Recomputed on every read by summing CurLevel over the branches list, so only branches
        /// that were added to the list are counted.
        /// </summary>
        public int levelSum
        {
            get { return branches.Sum(scienceBranch => scienceBranch.CurLevel); }
        }

        public double sciPotential
        {
            get { return Scientific.Coeff; }
        }

        /// <summary>
        /// Capacity 8 matches the eight branches the constructor adds. The list order differs from
        /// the field order because Scientific is added last, so code that indexes into branches by
        /// position sees that order.
        /// </summary>
        public List<ScienceBranch> branches = new List<ScienceBranch>(8);

        private Science()
        {
        }

        public Science(Country c)
        {
            country = c;
            PopulationDense = new ScienceBranch(this, Lang.Urb_Lvl);
            Monetary = new ScienceBranch(this, Lang.Fin_Lvl);
            PopGrowth = new ScienceBranch(this, Lang.Demogr_Lvl);
            WarTech = new ScienceBranch(this, Lang.War_Lvl);
            Agriculture = new ScienceBranch(this, Lang.Agri_Lvl);
            Scientific = new ScienceBranch(this, Lang.Sci_Lvl);
            Fishery = new ScienceBranch(this, Lang.Fish_Lvl);
            Navy = new ScienceBranch(this, Lang.Nav_Lvl);

            branches.Add(PopulationDense);
            branches.Add(Monetary);
            branches.Add(PopGrowth);
            branches.Add(WarTech);
            branches.Add(Agriculture);
            branches.Add(Fishery);
            branches.Add(Navy);
            branches.Add(Scientific);

            // Starting coefficients are 1 for most branches, 4 for PopGrowth and 10 for Monetary.
            Agriculture.Coeff = PopulationDense.Coeff = Fishery.Coeff = 1;
            Navy.Coeff = Scientific.Coeff = WarTech.Coeff = 1;
            PopGrowth.Coeff = 4;
            Monetary.Coeff = 10;

            // The growth values form four groups: 1.05 for Agriculture and Fishery, 1.07 for
            // Monetary, 1.08 for PopulationDense and PopGrowth, and 1.12 for Navy, WarTech and
            // Scientific.
            Monetary.CoeffGrowth = 1.07;
            Agriculture.CoeffGrowth = Fishery.CoeffGrowth = 1.05;
            PopulationDense.CoeffGrowth = PopGrowth.CoeffGrowth = 1.08;
            Navy.CoeffGrowth = WarTech.CoeffGrowth = Scientific.CoeffGrowth = 1.12;
        }
    }
}
