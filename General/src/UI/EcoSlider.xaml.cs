/*
 * A slider control for hiring or building, and firing or selling, units of one kind. Radio buttons
 * pick the direction, the slider picks a count, and OK carries it out through delegates passed to
 * SetDelegates. Update recomputes the slider's maximum, either from the current country's money
 * and peasants or from the getter, and resets the count to zero. SetDelegates has to run before OK
 * is pressed or fire mode is picked. It also subscribes to the current country's economy, so money
 * changes refresh the maximum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using General.GameClasses;
using System.ComponentModel;
using General.LangRes;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Tasks;
using General.Utils;
using General;

namespace General.UI
{
    public partial class EcoSlider : UserControl
    {
        public Brush UnitIcon { get; set; }
        public string Unit { get; set; }
        public int UnitCost { get; set; }
        /// <summary>
        /// Peasants used per unit. The default of 1 keeps the division in Update defined when the
        /// property is never set.
        /// </summary>
        private int _peasantsNeeded = 1;
        public int PeasantsNeeded
        {
            get { return _peasantsNeeded; }
            set { _peasantsNeeded = value; }
        }
        public bool isHireable { get; set; }
        /// <summary>
        /// Zero means removal brings no money, so the cost line shows a unit count instead of
        /// dollars.
        /// </summary>
        private int _sellcost = 0;
        public int SellCost
        {
            get { return _sellcost; }
            set { _sellcost = value; }
        }
        
        Fire fire;
        Hire hire;
        Getter getter;

        public EcoSlider()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UnitIconImg.Fill = UnitIcon;
            if (isHireable)
            {
                HireRB.Content = Lang.Hire_eco;
                FireRB.Content = Lang.Fire_eco;
            }
            else
            {
                HireRB.Content = Lang.Build_eco;
                FireRB.Content = Lang.Sell_eco;
            }
            // Unit arrives as an English key and is replaced by its localized text here; any other
            // value is shown as given.
            switch (Unit)
            {
                case "Scientists": Unit = Lang.Scientists; break;
                case "Soldiers": Unit = Lang.Soldiers; break;
                case "Ships": Unit = Lang.Ships; break;
            }
            UnitTB.Text = Unit;
            Update();
        }

        public void Update()
        {
            //Для иницилизации

                if (HireRB == null)
                    return;

            if (Game.CurCountry == null)
                return;
            if (HireRB.IsChecked == true)
            {
                // One peasant is always held back, and integer division rounds down. Example: 250
                // money, UnitCost 100, 7 peasants and 2 per unit give min(2, 3) = 2.
                ValSlider.Maximum = Math.Min(Game.CurCountry.Eco.Money / UnitCost, (Game.CurCountry.Eco.Peasants-1) / _peasantsNeeded);
            }
            else if (FireRB.IsChecked == true)
            {
                ValSlider.Maximum = getter();
            }
            ValSlider.Value = 0;
            // Called directly because setting Value to 0 when it is already 0 raises no
            // ValueChanged, yet the cost text must follow the new mode.
            ValSlider_ValueChanged(null, null);
            MaxValTB.Text = ((int)ValSlider.Maximum) + "";
        }

        public void SetDelegates(Fire vFire, Hire vHire, Getter vGetter)
        {
            hire = vHire;
            fire = vFire;
            getter = vGetter;
            Game.CurCountry.Eco.PropertyChanged += new PropertyChangedEventHandler(Eco_PropertyChanged);
        }

        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            ValSlider.Value = ValSlider.Maximum;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // The slider's double value is truncated toward zero, so any count below 1 does
            // nothing.
            int val = (int)ValSlider.Value;
            if (val < 1)
                return;
            if (HireRB.IsChecked == true)
                hire(val);
            else if (FireRB.IsChecked == true)
            {
                string msg = "";
                string caption = "";
                if (isHireable)
                {
                    msg = Lang.Fire_eco + " " + val + " " + Unit + "?";
                    caption = Lang.Fire_eco;
                }
                else
                {
                    msg = Lang.Sell_eco + " " + val + " " + Unit + "?";
                    caption = Lang.Sell_eco;
                }
                // Only removal asks for confirmation; hiring runs at once.
                if (MessageBox.Show(msg, caption, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    fire(val);
            }
            Update();
        }

        private void Eco_PropertyChanged(object sender, PropertyChangedEventArgs Info)
        {
            // Other economy property changes are ignored here.
            if (Info.PropertyName == "Money")
                Update();
        }

        private void HireRB_Checked(object sender, RoutedEventArgs e)
        {
            Update();
        }

        private void FireRB_Checked(object sender, RoutedEventArgs e)
        {
            Update();
        }

        /// <summary>
        /// Checking HireRB raises HireRB_Checked, which calls Update. If it is already checked, no
        /// event fires, so Update is called directly.
        /// </summary>
        public void SetHireState()
        {
            if (HireRB.IsChecked == true)
                Update();
            else
                HireRB.IsChecked = true;
        }

        private void ValSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int val = (int)ValSlider.Value;
            if (HireRB.IsChecked == true)
                CostTB.Text = "$" + (val * UnitCost);
            else if (FireRB.IsChecked == true)
            {
                // Example: with SellCost 0 and 3 selected, the text reads "3 " plus the unit name;
                // with SellCost 50 it reads "$150".
                if (_sellcost == 0)
                {
                    CostTB.Text = val + " " + Unit;
                }
                else
                    CostTB.Text = "$" + (val * _sellcost);
            }
        }
    }
}
