/*
 * Lets each human player in turn choose a country, either by tapping the map or by stepping
 * through the countries with Next and Prev, then name a ruler and confirm. The constructor resets
 * earlier selections and computes territory sizes before anything is shown. Every way of choosing
 * sets SelectedId and then calls updateUI to show that country. ConfirmButton_Click hands the
 * choice to Game and advances SelectingPlayerNum, and once every one of Game.humPlayers has chosen
 * it opens the game page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using General.Utils;
using General.GameClasses;
using ZalnoRen.Models;
using General.LangRes;

namespace General
{
    public partial class CountrySelectionPage : PhoneApplicationPage
    {
        /// <summary>
        /// Country ids run from 1 to countriesNum, and 0 means nothing is chosen, so updateUI and
        /// ConfirmButton_Click do nothing while it is 0.
        /// </summary>
        int SelectedId = 0;
        int SelectingPlayerNum = 1;
        public CountrySelectionPage()
        {
            InitializeComponent();

             Game.ResetSelections();

             Game.CalcTerrAmount();
        }
       
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // SelectingPlayerNum starts at 1 and only grows, so if Loaded fires again later the
            // map is not redrawn and the first player's prompt is not shown twice.
            if (SelectingPlayerNum <= 1)
            {
                WorldDrawer.DrawMap(MapCnv, Game.world, false, true, true);
                ShowReadyMes();
            }
        }

        private void ShowReadyMes()
        {
            if (Game.humPlayers > 1)//show only if two or more human players
                MessageBox.Show(Lang.Player_Num + SelectingPlayerNum + Lang.No_Peeping);
        }

        private void NextCountryBtn_Click(object sender, RoutedEventArgs e)
        {
            SelectedId += 1;
            // The loop skips countries that are not AI-ruled, which are the ones already taken by
            // a human, and wraps past the end. For example, with countriesNum 5 and SelectedId 5,
            // it moves to 6, wraps to 1, and if 1 is taken it stops on 2.
            while (true)
            {
                if (SelectedId > Game.world.countriesNum) SelectedId = 1;
                if (Game.world.Countries[SelectedId].IsRuledByAI) break;
                SelectedId += 1;
            };

            if (SelectedId > Game.world.countriesNum) SelectedId = Game.world.countriesNum;

            updateUI();
        }

        private void PrevCountryBtn_Click(object sender, RoutedEventArgs e)
        {
            SelectedId -= 1;
            while (true)
            {
                // The loop wraps below 1 back to countriesNum, mirroring the forward search in
                // NextCountryBtn_Click.
                if (SelectedId < 1) SelectedId = Game.world.countriesNum;
                if (Game.world.Countries[SelectedId].IsRuledByAI) break;
                SelectedId -= 1;
            };

            if (SelectedId < 1) SelectedId = 1;

            updateUI();
        }

        private void updateUI()
        {
            if (SelectedId == 0) return;

            CountryTB.Text = genUtils.GetCountryName(SelectedId) + " - " 
                         + Game.world.Countries[SelectedId].TerrQuantity + " " + Lang.sq_mi;
            CountryColRect1.Fill = genUtils.GetCountryColor(SelectedId);
            CountryColRect2.Fill = genUtils.GetCountryColor(SelectedId);

            // A fresh random ruler name is suggested on every selection change, which replaces
            // anything the player typed for the previous country.
            RulerNameTB.Text = genUtils.GetRandomRulerName();
            RulerNameTB.IsEnabled = true;
            ConfirmButton.IsEnabled = true;            
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedId == 0) return;
            // A map tap can select a country that another player has already taken, because
            // MapCnv_Tap does no filtering, so that case is rejected here.
            if (!Game.world.Countries[SelectedId].IsRuledByAI)
            {
                MessageBox.Show(Lang.Country_Ocupied);
                return;
            }

            Game.PlayerSelectedCountry(SelectedId, RulerNameTB.Text);

            SelectingPlayerNum += 1;

            if (SelectingPlayerNum > Game.humPlayers)
                App.GotoGamePage();
            else
            {
                // The form is cleared and Confirm is disabled so that the next player must make a
                // fresh pick.
                CountryTB.Text = "";
                CountryColRect1.Fill = null;
                CountryColRect2.Fill = null;
                RulerNameTB.Text = "";
                RulerNameTB.IsEnabled = false;
                ConfirmButton.IsEnabled = false;
                // The prompt is deferred through the dispatcher, so it appears after this click
                // handler has finished.
                Dispatcher.BeginInvoke(new Action(ShowReadyMes));
            }
        }

        private void MapCnv_Tap(object sender, GestureEventArgs e)
        {
            Point pos = e.GetPosition(MapCnv);
            // The tap position is scaled from canvas size to grid size. For example, with world
            // size 100 and a 400-wide canvas, X 200 gives column 50. The owner of that cell
            // becomes the selection, and an owner of 0 leaves the form unchanged.
            SelectedId = Game.world.matrix[(int)(Game.world.size * pos.X / MapCnv.Width), (int)(Game.world.size * pos.Y / MapCnv.Height)].CurOwner;
            updateUI();
        }        
}
}
