/*
 * Random-map setup page. The sliders for country count, map size and water share are preset from
 * the difficulty and from saved settings. A preview world is built on a background thread and then
 * drawn on the UI thread. Next stores the rounded slider values and starts a new game. Idle
 * detection is off while the page is open, so the screen stays lit, and it is turned back on when
 * the page unloads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Threading;
using Microsoft.Phone.Shell;
using General.GameClasses;
using General.Utils;
using General.LangRes;
namespace General
{
    public partial class RandomMapSettingsPage : PhoneApplicationPage
    {
        World map;
        private Thread MapCreationThread;
        public RandomMapSettingsPage()
        {
            InitializeComponent();
            // The country count can never go below two, or below the number of human players.
            CountryNumSlider.Minimum = Math.Max(Game.humPlayers, 2);
            // Difficulty 3 fixes 20 countries on a size 150 map and locks both sliders. Difficulty
            // 1 caps the count at 5. Any other difficulty uses the saved values.
            if (Game.Difficulty == 3)
            {
                CountryNumSlider.Value = 20;
                CountryNumSlider.IsEnabled = false;
                MapSizeSlider.Value = 150;
                MapSizeSlider.IsEnabled = false;
            }
            else if (Game.Difficulty == 1)
            {
                CountryNumSlider.Value = 5;
                CountryNumSlider.Maximum = 5;
                MapSizeSlider.Value = AppSettings.MapSize;
            }
            else
            {
                CountryNumSlider.Value = AppSettings.CountriesNum;
                MapSizeSlider.Value = AppSettings.MapSize;
            }
            WaterAmountSlider.Value = AppSettings.WaterAmount;

            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;//НЕ ПОГАСАЕТ ЭКРАН
        }
        void GenerateMap_Click(object sender, RoutedEventArgs e)
        {
            GenMap.ResetTransform();

            MapTB.Visibility = Visibility.Visible;
            MapTB.Text = Lang.Generating;
            NextBtn.IsEnabled = GenerateMapBtn.IsEnabled = false;

            int size = int.Parse(MapSizeTB.Text);
            int num = int.Parse(CountryNumTB.Text);
            // The last character of the water text, a trailing sign such as %, is dropped before
            // parsing.
            int water = int.Parse(WaterAmountTB.Text.Substring(0, WaterAmountTB.Text.Length - 1));

            // The world is built off the UI thread, and drawing and re-enabling the buttons are
            // marshalled back through Dispatcher. The buttons stay disabled until then, so a
            // second generation cannot start.
            MapCreationThread = new Thread(() =>
            {
                map = new World(size, num, water, GenMap.MapCanvas); //Основная работа потока

                Dispatcher.BeginInvoke(() =>
                {
                    MapTB.Visibility = Visibility.Collapsed;
                    WorldDrawer.DrawMap(GenMap.MapCanvas, map, false, true, true);
                    NextBtn.IsEnabled = GenerateMapBtn.IsEnabled = true;
                });
            });
            MapCreationThread.Start();
        }
        void Next_Click(object sender, RoutedEventArgs e)
        {
            //Запись настроек в реестр
            AppSettings.CountriesNum = (int)Math.Round(CountryNumSlider.Value);
            AppSettings.MapSize = (int)Math.Round(MapSizeSlider.Value);
            AppSettings.WaterAmount = (int)Math.Round(WaterAmountSlider.Value);
            // The settings are stored before Game.NewGame runs, and GameType is set after it.
            Game.NewGame();
            Game.GameType = PacketTypes.GameTypes.random;
            if (!Game.IsOnline)
                App.GotoCountrySelectionPage();
            else
                App.GotoCreatedGamePage();
        }

        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Leaving the page resets World.Generating and gives control of screen dimming back to
            // the system.
            World.Generating = false;
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }
    }
}
