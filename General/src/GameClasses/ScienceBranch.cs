/*
 * Tracks one research branch of a country's science. Each Develop call adds the assigned men to
 * Progress. When Progress reaches the cost, the branch gains a level, the base cost grows by 1.37
 * and Coeff is multiplied by CoeffGrowth. SetScience restores a saved level from comma-separated
 * text and replays that growth.
 */
using System;
using General.LangRes;
using General.Utils;

namespace General.GameClasses
{
    public class ScienceBranch
    {
        public string Name { get; private set; }
        public int CurLevel { get; set; }
        public int OriginalTNL { get; set; }
        /// <summary>
        /// The cost is the base cost divided by the owning Science's sciPotential and rounded up;
        /// for example, 100 over a potential of 1.5 gives 67.
        /// </summary>
        public int ToNextLevel { get { return (int)Math.Ceiling(OriginalTNL / sci.sciPotential); } }
        public int Progress { get; set; }
        public int BusyMen { get; set; }
        public double Coeff { get; set; }
        public double CoeffGrowth { get; set; }

        private int _needMen;
        public int NeedMen
        {
            get
            {
                if (!Game.IsOnline)
                    return GetNeedMen();
                return _needMen;
            }
            set { _needMen = value; }
        }
        Science sci;

        private ScienceBranch()
        {
        }

        public ScienceBranch(Science s, string name)
        {
            Name = name;
            CurLevel = 1;
            OriginalTNL = (int)(Math.Pow(20.0 / Game.world.countriesNum, 0.625) * (Game.world.size * Game.world.size * (1 - Game.world.WaterPercent)) / 100);
            Progress = 0;
            sci = s;
        }

        public void Develop()
        {
            Progress += BusyMen;
            // At most one level is gained per call. The leftover progress is computed with the old
            // cost, before OriginalTNL grows.
            if (Progress >= ToNextLevel)
            {
                Progress -= ToNextLevel;
                OriginalTNL = (int)(OriginalTNL * 1.37); 
                CurLevel++;
                Coeff *= CoeffGrowth;
                EventManager.Add(sci.country, CurLevel + Lang.Th + Name + Lang.Discovered);
            }
        }

        public void SetScience(string Info)
        {
            string[] s = Info.Split(',');
            CurLevel = int.Parse(s[0]);
            Progress = int.Parse(s[1]);
            BusyMen = int.Parse(s[2]);
            
            // Coeff and OriginalTNL must still hold their level-1 values here, because both are
            // scaled by CurLevel-1 growth steps; for example, level 3 multiplies OriginalTNL by
            // 1.37² ≈ 1.877.
            Coeff *= Math.Pow(CoeffGrowth, CurLevel - 1);
            OriginalTNL = (int)(OriginalTNL * Math.Pow(1.37, (CurLevel - 1)));
        }

        //нужно только для оффлайна
        private int GetNeedMen()
        {
            return ToNextLevel - Progress;
        }
    }
}
