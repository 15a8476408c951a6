using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using General.GameClasses;
using General.LangRes;
using General.Utils;

namespace General
{
    /// <summary>
    /// End of an offline game: one of Game.Stats' series (in Statistic.AllValues' order), as a line
    /// per country with its value for each year; OK or Back leads to the main page.
    /// </summary>
    public partial class StatPage : PhoneApplicationPage
    {
        public StatPage()
        {
            InitializeComponent();
            if (Game.Winner != null)
                WinnerTB.Text = Lang.State + " " + Game.Winner.Name + Lang.Has_Won;
            YearsTB.Text = Lang.Year + " " + Game.Stats.StartYear + " - " + Game.CurYear;
            SeriesLB.SelectedIndex = 11;
        }

        private void SeriesLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int series = SeriesLB.SelectedIndex;
            if (series < 0)
                return;
            StatLB.Items.Clear();
            for (int i = 1; i < Game.Stats.CountryStats.Count; i++)
                StatLB.Items.Add(genUtils.GetCountryName(i) + ": " + string.Join(" ", Game.Stats.CountryStats[i].AllValues[series]));
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            App.GotoMainPage();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            App.GotoMainPage();
        }
    }
}
