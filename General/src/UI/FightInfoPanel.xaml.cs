using System.Windows;
using System.Windows.Controls;
using General.LangRes;
using General.Utils;

namespace General.UI
{
    /// <summary>
    /// Shows one fight of the events list over the game page: who fought whom, each side's units
    /// before and after, and the territory taken. Back or OK hides it.
    /// </summary>
    public partial class FightInfoPanel : UserControl
    {
        public FightInfoPanel()
        {
            InitializeComponent();
        }

        public void Show(ExtendedFightInfo info)
        {
            UnitsTB.Text = info.IsSeaFight ? Lang.Ships : Lang.Soldiers;
            AttackerFlag.Fill = genUtils.GetCountryFlag(info.Attacker.ID);
            AttackerTB.Text = info.Attacker.Name;
            AttUnitsTB.Text = info.attBeginUnits + " > " + info.attEndUnits;
            DefenderFlag.Fill = genUtils.GetCountryFlag(info.Defender.ID);
            DefenderTB.Text = info.Defender.Name;
            DefUnitsTB.Text = info.defBeginUnits + " > " + info.defEndUnits;
            CapturedTB.Text = Lang.Territory + " " + info.TerrCaptured + Lang.sq_mi;
            Visibility = Visibility.Visible;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
