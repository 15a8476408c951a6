/*
 * Wraps a hall-of-fame Record in a list entry showing place, winner and score, and on request
 * shows every stored field in a message box.
 */
using System.Windows;
using System.Windows.Controls;
using General.LangRes;

namespace General.SaveLoad
{
    /// <summary>
    /// One line of the hall of fame: place, winner and score; ShowInfo tells the whole record.
    /// </summary>
    public class RecordListItem : ListBoxItem
    {
        public Record Record { get; private set; }

        public RecordListItem(Record r, int place)
        {
            Record = r;
            // With place 1, winner Rome and score 500, the line reads "1. Rome - 500".
            Content = place + ". " + r.WinnerName + " - " + r.Score;
        }

        public void ShowInfo()
        {
            // Each field goes on its own line after its localized label.
            MessageBox.Show(Record.WinnerName + "\n"
                            + Lang.Scores + " " + Record.Score + "\n"
                            + Lang.Year + " " + Record.YearOfVictory + "\n"
                            + Lang.Rec_Countries + " " + Record.TotalCountries + "\n"
                            + Lang.Rec_Destroyed + " " + Record.CountriesDestroyed + "\n"
                            + Lang.Rec_Science + " " + Record.SumSciLevs + "\n"
                            + Lang.Rec_Saves + " " + Record.SavesNum);
        }
    }
}
