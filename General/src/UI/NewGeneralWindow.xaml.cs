/*
 * Implements a panel for hiring a general or an admiral for the current country. Reset fills in
 * default values, and moving a slider reprices the hire and colours the price red when the country
 * can't afford it. The hire button checks the country's money against the last computed cost. It
 * then buys the warlord, refreshes the enclosing warlords page and hides the panel.
 */
using General.GameClasses;
using General.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using General.LangRes;
using PacketTypes.Packets.InGame;

namespace General.UI
{
    public partial class NewGeneralWindow: UserControl
    {
        /// <summary>
        /// Holds the last computed price; HireBtn_Click relies on UpdateCost having run since the
        /// sliders last changed.
        /// </summary>
        double cost;
        private SolidColorBrush red;

        public NewGeneralWindow()
        {
            InitializeComponent();
            red = new SolidColorBrush(Colors.Red);
        }

        public void Reset()
        {
            this.MoneyTB.Text = "$" + Game.CurCountry.Eco.Money;
            this.AdmiralRB.IsChecked = false;
            this.GeneralRB.IsChecked = true;
            NameTB.Text = genUtils.GetRandomGeneralName();
            SkillSlider.Value = 1;
            SpeedSlider.Value = 1;
            AgeSlider.Value = 15;
            // Called directly so the price refreshes even when the slider values were already at
            // these defaults and no change event fires.
            UpdateCost();
        }

        private void HireBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Game.CurCountry.Eco.Money < (int)cost) // If not enough player's money, don't hire
            {
                MessageBox.Show(Lang.Not_Enough_Money); 
                return;
            }
            GenType genType = GenType.General;
            if (AdmiralRB.IsChecked == true)
            {
                genType = GenType.Admiral;
            }
            // The values come from the text boxes, and int.Parse throws if any of them holds
            // non-numeric text.
            Game.CurCountry.Eco.BuyWarLord(int.Parse(AgeTB.Text), int.Parse(SkillTB.Text), int.Parse(SpeedTB.Text), genType, NameTB.Text);
            ((this.Parent as Grid).Parent as WarlordsPage).Update();
            this.Visibility = Visibility.Collapsed;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateCost();            
        }

        public void UpdateCost()
        {
            // Slider ValueChanged can fire during InitializeComponent, before the named elements
            // are assigned, so it returns early then.
            if (AgeTB == null) return;
            var age = (int)AgeSlider.Value;
            var skill = (int)SkillSlider.Value;
            var speed = (int)SpeedSlider.Value;
            cost = genUtils.CalculateWarlordCost(age, skill, speed);
            PriceTB.Text = "$" + (int)cost;
            // Money is compared with the truncated price, so a cost of 99.7 shows as $99 and 99 in
            // the bank is enough.
            if (Game.CurCountry.Eco.Money < (int)cost) { PriceTB.Foreground = red; }
            else { PriceTB.Foreground = (SolidColorBrush)Application.Current.Resources["PhoneForegroundBrush"]; }
        }        
    }
}
