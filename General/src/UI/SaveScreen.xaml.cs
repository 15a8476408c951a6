using System.Windows;
using System.Windows.Controls;
using General.GameClasses;
using General.Utils;

namespace General.UI
{
    /// <summary>
    /// The game page's save screen: a name for the save (the country and year to start with),
    /// saved with genUtils.SaveGame as a player's save.
    /// </summary>
    public partial class SaveScreen : UserControl
    {
        public SaveScreen()
        {
            InitializeComponent();
        }

        public void Show()
        {
            SaveNameTB.Text = Game.CurCountry.Name + " " + Game.CurYear;
            Visibility = Visibility.Visible;
        }

        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            string name = SaveNameTB.Text.Trim();
            if (name.Length == 0)
                return;
            genUtils.SaveGame(name, false);
            Visibility = Visibility.Collapsed;
        }

        private void CancelSaveBtn_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
