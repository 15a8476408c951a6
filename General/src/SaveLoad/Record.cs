/*
 * Maps one finished game's result to a LINQ to SQL table row and derives its score from the stored
 * counts and the current difficulty.
 */
using System;
using System.Data.Linq.Mapping;
using General.GameClasses;

namespace General.SaveLoad
{
    [Table]
    public class Record
    {
        public Record() { }

        /// <summary>
        /// The arithmetic is integer, so each division truncates, and the +1 keeps a victory in
        /// year 0 from dividing by zero. Example: 10 countries, 3 destroyed, science sum 40, year
        /// 99 give 1410000/100 = 14100; difficulty 2 gives 7050, and difficulty 3 with SavesCount 3
        /// divides by √4 to give 7050. The result is also stored in Score.
        /// </summary>
        public int CalculateScore() {
            //счет = (10000 + всего_стран * истреблено_стран * 20 000 + сумма_уровней_науки * 20 000)/(год_победы + 1)
            int score = (10000 +
                    TotalCountries*CountriesDestroyed*20000 +
                    SumSciLevs*20000)/(YearOfVictory + 1);
            if (Game.Difficulty == 2) score /= 2;
            if (Game.Difficulty == 3) score = (int)(score/Math.Sqrt(Game.SavesCount + 1));
            Score = score;
            return score;
        }

        /// <summary>
        /// The database assigns ID on insert.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true)]
        public int ID { get; set; }

        [Column(CanBeNull = false)]
        public string WinnerName { get; set; }

        [Column(CanBeNull = false)]
        public int Score { get; set; }

        [Column(CanBeNull = false)]
        public int TotalCountries { get; set; }

        [Column(CanBeNull = false)]
        public int CountriesDestroyed { get; set; }

        [Column(CanBeNull = false)]
        public int YearOfVictory { get; set; }

        [Column(CanBeNull = false)]
        public int SumSciLevs { get; set; }

        // кол-во сохраненных стран на момент выигрыша
        [Column(CanBeNull = false)]
        public int SavesNum { get; set; }
    }
}
