/*
 * Shows one Warlord as a list item: its name, its orders, and its soldier or ship count with the
 * matching short label. The fields are filled when the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using General.GameClasses;
using General.LangRes;
using PacketTypes.Packets.InGame;

namespace General
{
    public partial class GeneralItem : UserControl
    {
        /// <summary>
        /// This must be assigned before the control loads; otherwise the item stays blank.
        /// </summary>
        public Warlord warlord;
        
        public GeneralItem()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(warlord == null) return;

            // Land warlords show Soldiers; every other type shows Ships.
            if (warlord.Type == GenType.General)
            {
                var b = new Binding("Soldiers") { Source = warlord };
                ArmyTB.SetBinding(TextBlock.TextProperty, b);
                ArmyLbl.Text = Lang.Soldiers_short;
            }
            else
            {
                var b = new Binding("Ships") { Source = warlord };
                ArmyTB.SetBinding(TextBlock.TextProperty, b);
                ArmyLbl.Text = Lang.Ships_short;
            }

            var b2 = new Binding("Orders") { Source = warlord };
            OrdersTB.SetBinding(TextBlock.TextProperty, b2);
            
            // The name is copied once, unlike the bound fields, so a later rename does not update
            // this item.
            NameTB.Text = warlord.Name;
        }
    }
}
