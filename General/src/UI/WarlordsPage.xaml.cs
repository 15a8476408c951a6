/*
 * Lets the player manage the current country's army and navy leaders. Update rebinds the
 * free-soldier and free-ship counters, refills the leader list and calls UpdateGenInfo, which
 * shows the selected leader's stats, order list and unit slider. Choosing an order writes it to
 * the leader and moves units between that leader and the country's free pool. Dragging the slider
 * moves only the difference. Most handlers read the leader from GensList.SelectedItem, so they
 * expect a leader to be selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;
using PacketTypes.Packets.InGame;
using General.GameClasses;
using General.Utils;
using General.LangRes;

namespace General.UI
{
    public partial class WarlordsPage : UserControl
    {
		public WarlordsPage()
		{
			InitializeComponent();
		}



		public void Update()
		{
			this.newGenWindow.Visibility = System.Windows.Visibility.Collapsed;

			// These are bindings, not copied text, and they are rebuilt on every Update so they
			// follow whatever Game.CurCountry is at that moment.
			Binding lbind = new Binding("FreeSoldiers");
			lbind.Source = Game.CurCountry.Eco;
			this.FreeSolNumTB.SetBinding(TextBlock.TextProperty, lbind);

			Binding lbind2 = new Binding("FreeShips");
			lbind2.Source = Game.CurCountry.Eco;
			this.FreeShipsNumTB.SetBinding(TextBlock.TextProperty, lbind2);

			// The new items start unselected, so the UpdateGenInfo call below hides the details
			// grid until the player picks a leader.
			this.GensList.Items.Clear();
			foreach(Warlord w in Game.CurCountry.WarLords)
			{
				ListBoxItem lbi = new ListBoxItem();
				lbi.Content = new GeneralItem() { warlord = w };
				this.GensList.Items.Add(lbi);	
			}
			UpdateGenInfo();

		}



		public void UpdateGenInfo()
		{
			if (this.GensList.SelectedItem == null)
			{
				this.GenInfoGrid.Visibility = System.Windows.Visibility.Collapsed;
				return;
			}
			
			this.GenInfoGrid.Visibility = System.Windows.Visibility.Visible;

			Warlord wl = ((this.GensList.SelectedItem as ListBoxItem).Content as GeneralItem).warlord;

			UpdateOrdersLB(wl);
			
			this.GenNameTB.Text = (wl.Type == GenType.Admiral? Lang.Admiral: Lang.General) + " " + wl.Name;
			this.AgeTB.Text = Lang.Age + (wl.Age) + Lang.Years;
			this.SkillTB.Text = Lang.Skill + (wl.Skill);
			this.SpeedTB.Text = Lang.Speed + (wl.Speed);
			this.MoraleTB.Text = Lang.Morale + (wl.Morale);
			
			// The slider still holds the last leader's count; fitting it to this one moves no units.
			this.ArmyNumSlider.ValueChanged -= ArmyNumSlider_ValueChanged;
			UpdateGenSlider();
			this.ArmyNumSlider.ValueChanged += ArmyNumSlider_ValueChanged;
		}


		public void UpdateGenSlider()
		{
			if (this.GensList.SelectedItem == null)
			{
				return;
			}

			Warlord wl = ((this.GensList.SelectedItem as ListBoxItem).Content as GeneralItem).warlord;

			if (wl.Type == GenType.General)
			{
				// The slider spans every unit this leader could hold: its own plus the free pool.
				// For example, 30 soldiers and 20 free soldiers give a maximum of 50.
				this.ArmyNumSlider.Maximum = wl.Soldiers + Game.CurCountry.Eco.FreeSoldiers;
				this.ArmyNumSlider.Value = wl.Soldiers;
				this.ArmyTB.Text = Lang.Soldiers_info + wl.Soldiers;
				return;
			}

			this.ArmyNumSlider.Maximum = wl.Ships + Game.CurCountry.Eco.FreeShips;
			this.ArmyNumSlider.Value = wl.Ships;
			this.ArmyTB.Text = Lang.Ships_info + wl.Ships;

		}



		public void UpdateOrdersLB(Warlord gen)
		{
			this.OrdersLB.Items.Clear();
			// Selecting the leader's own order below only shows it: its units stay as the player set them.
			this.OrdersLB.SelectionChanged -= OrdersLB_SelectionChanged;

			var restItem = new OrderListItem() { Order = OrdersType.Rest, Target = 0, Content = Lang.Rest };
			var studyItem = new OrderListItem() { Order = OrdersType.Study, Target = 0, Content = Lang.Study };
			// Defend targets the leader's own country, while Rest and Study use target 0, which
			// OrdersLB_SelectionChanged reads as an order that needs no units.
			var defendItem = new OrderListItem() { Order = OrdersType.Defend, Target = gen.country.ID, Content = Lang.Defend };

			this.OrdersLB.Items.Add(restItem);
			if (gen.Action == OrdersType.Rest)
			{
				this.OrdersLB.SelectedItem = restItem;
			}

			this.OrdersLB.Items.Add(studyItem);
			if (gen.Action == OrdersType.Study)
			{
				this.OrdersLB.SelectedItem = studyItem;
			}

			this.OrdersLB.Items.Add(defendItem);
			if (gen.Action == OrdersType.Defend)
			{
				this.OrdersLB.SelectedItem = defendItem;
			}

			if (gen.Type == GenType.Admiral)
			{
				// Explore also keeps target 0, which is why it is special-cased when units are
				// assigned.
				var exploreItem = new OrderListItem() { Order = OrdersType.Explore, Content = Lang.Explore };
				this.OrdersLB.Items.Add(exploreItem);
				if (gen.Action == OrdersType.Explore)
				{
					this.OrdersLB.SelectedItem = exploreItem;
				}
			}

			// Generals may attack land neighbours and admirals sea neighbours; entries of 0 and
			// the country's own ID are skipped.
			List<int> Neighbors = ( gen.Type == GenType.General ? Game.CurCountry.Neighbors :  Game.CurCountry.SeaNeighbors);
			foreach (int i in Neighbors)
			{
				if (i != 0 && i != Game.CurCountry.ID)
				{
					var item = new OrderListItem() { Order = OrdersType.Attack, Target = i, Content = Lang.Attack + genUtils.GetCountryName(i) };
					this.OrdersLB.Items.Add(item);
					if ( gen.Action == OrdersType.Attack && gen.Target == i )
					{
						this.OrdersLB.SelectedItem = item;
					}
				}
			}
			this.OrdersLB.SelectionChanged += OrdersLB_SelectionChanged;
		}

		private void GensList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateGenInfo();
		}




		private void OrdersLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Clearing OrdersLB raises this event with nothing selected, hence the early return.
			if (this.OrdersLB.SelectedItem == null)
			{
				return;
			}
			Warlord gen = ((this.GensList.SelectedItem as ListBoxItem).Content as GeneralItem).warlord;
			OrderListItem item = this.OrdersLB.SelectedItem as OrderListItem;
			gen.Target = item.Target;
			gen.Action = item.Order;
			// Rest and Study release all the leader's units to the pool, while Defend, Explore and
			// Attack take every free unit.
			if (gen.Target == 0 && gen.Action != OrdersType.Explore)
			{
				gen.FreeUnits();
			}
			else
			{
				gen.GetAllUnits();
			}

			UpdateGenSlider();
		}

		private void ArmyNumSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			Warlord gen = ((this.GensList.SelectedItem as ListBoxItem).Content as GeneralItem).warlord;
			int dif;
			if (gen.Type == GenType.General)
			{
				 // Only the change is moved. Going from 30 to 45 gives dif 15, so free soldiers
				 // drop by 15 and the leader holds 45.
				 dif = (int)ArmyNumSlider.Value - gen.Soldiers;
				Game.CurCountry.Eco.FreeSoldiers -= dif;
				gen.Soldiers += dif;
				this.ArmyTB.Text = Lang.Soldiers_info + ": " + gen.Soldiers;
			}
			else
			{
				dif = (int)ArmyNumSlider.Value - gen.Ships;
				Game.CurCountry.Eco.FreeShips -= dif;
				gen.Ships += dif;
				this.ArmyTB.Text = Lang.Ships_info + ": " + gen.Ships;
			}
		}

		private void NewGenBtn_Click(object sender, RoutedEventArgs e)
		{
			this.newGenWindow.Reset();
			this.newGenWindow.Visibility = System.Windows.Visibility.Visible;	
		}

		private void DismissGenBtn_Click(object sender, RoutedEventArgs e)
		{
			// The prompt uses the displayed name, and any answer but OK leaves the leader in
			// place.
			MessageBoxResult res = MessageBox.Show(Lang.Fire_Warlord + this.GenNameTB.Text + "?", Lang.Dismiss, MessageBoxButton.OKCancel);
			if (res != MessageBoxResult.OK)
			{
				return;
			}
			Warlord gen = ((this.GensList.SelectedItem as ListBoxItem).Content as GeneralItem).warlord;
			Game.CurCountry.Eco.FireWarlord(gen);
			// Removing the selected item clears the selection, which hides the details through
			// GensList_SelectionChanged.
			this.GensList.Items.Remove(this.GensList.SelectedItem);
		}
	}
}
