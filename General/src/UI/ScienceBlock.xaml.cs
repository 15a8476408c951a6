/*
 * Shows one ScienceBranch's name, level, progress and busy count, and its buttons move scientists
 * through the current country's Eco. Update stores the branch it was given, and every button
 * passes that stored branch to Eco and then calls Update again, so the texts show the values after
 * the change.
 */
using System.Windows;
using System.Windows.Controls;
using General.GameClasses;

namespace General.UI
{
    /// <summary>
    /// One science branch of the current country: its level and progress, and the scientists
    /// working on it, moved to and from the free pool through Economy's *ScientistToBranch methods.
    /// </summary>
    public partial class ScienceBlock : UserControl
    {
        /// <summary>
        /// Set only by Update, so Update must run before any button is used.
        /// </summary>
        ScienceBranch branch;

        public ScienceBlock()
        {
            InitializeComponent();
        }

        public void Update(ScienceBranch br)
        {
            branch = br;
            BranchTB.Text = br.Name;
            LevelTB.Text = br.CurLevel + "";
            ProgressTB.Text = br.Progress + "/" + br.ToNextLevel;
            BusyTB.Text = br.BusyMen + "";
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // The refresh reads the branch's own fields, so it shows whatever Eco changed on that
            // object.
            Game.CurCountry.Eco.MinScientistToBranch(branch);
            Update(branch);
        }

        private void LessBtn_Click(object sender, RoutedEventArgs e)
        {
            // Moves one scientist, as a difference of -1; MoreBtn uses +1.
            Game.CurCountry.Eco.DifScientistToBranch(branch, -1);
            Update(branch);
        }

        private void MoreBtn_Click(object sender, RoutedEventArgs e)
        {
            Game.CurCountry.Eco.DifScientistToBranch(branch, 1);
            Update(branch);
        }

        private void OneYearBtn_Click(object sender, RoutedEventArgs e)
        {
            Game.CurCountry.Eco.OneYearScientistToBranch(branch);
            Update(branch);
        }

        private void AllBtn_Click(object sender, RoutedEventArgs e)
        {
            Game.CurCountry.Eco.MaxScientistToBranch(branch);
            Update(branch);
        }
    }
}
