/*
 * Builds a game map from the real-world map control. The page samples the control's rendered
 * pixels into a square World grid and rejects grids with too little land. It then runs country
 * generation for Game.world on a background thread. GenerateMap_Click toggles between generating a
 * map and discarding the shown one, and Next stays disabled until the worker reports success
 * through the Dispatcher. Next_Click copies the slider values into AppSettings and starts the
 * game, while screen idle detection is off from construction until unload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using General.GameClasses;
using System.Device.Location;
using General.Utils;
using System.Windows.Ink;
using General.LangRes;
using System.Windows.Media.Imaging;
using General.UI;
using System.Threading;
using System.Windows.Resources;


namespace General
{
    public partial class RealMapSettingsPage : PhoneApplicationPage
    {
        Thread MapCreationThread;

        /// <summary>
        /// Страница создания игры на основе карты реального мира.
        /// </summary>
        public RealMapSettingsPage()
        {
            InitializeComponent();

            // при создании сетевой игры должно быть как минимум двое игроков
            CountryNumSlider.Minimum = Game.humPlayers < 2 ? 2 : Game.humPlayers;

            if (Game.Difficulty == 3) // "падение мира"
            {
                // количество стран и размер карты предварительно установлены
                CountryNumSlider.Value = 20;
                CountryNumSlider.IsEnabled = false;
                MapSizeSlider.Value = 150;
                MapSizeSlider.IsEnabled = false;
            }
            else if (Game.Difficulty == 1)
            {
                // только пять стран и нельзя увеличивать
                CountryNumSlider.Value = 5;
                // Capping the maximum keeps the slider from going past five, while the map size
                // slider stays free.
                CountryNumSlider.Maximum = 5;
                MapSizeSlider.Value = AppSettings.MapSize;
            }
            else
            {
                CountryNumSlider.Value = AppSettings.CountriesNum;
                MapSizeSlider.Value = AppSettings.MapSize;
            }

            PhoneApplicationService phoneAppService = PhoneApplicationService.Current;

            // Disable user idle detection.
            phoneAppService.UserIdleDetectionMode = IdleDetectionMode.Disabled;
        }


        private void RealMap_ViewChangeEnd(object sender, Microsoft.Phone.Controls.Maps.MapEventArgs e)
        {
            // Zoom is held at 10 or below here and in RealMap_ViewChangeOnFrame, so Generate
            // always samples a view at that zoom or wider.
            if (RealMap.ZoomLevel > 10)
            {
                RealMap.ZoomLevel = 10;
            }
        }


        private void RealMap_ViewChangeOnFrame(object sender, Microsoft.Phone.Controls.Maps.MapEventArgs e)
        {
            if (RealMap.ZoomLevel > 10)
            {
                RealMap.ZoomLevel = 10;
            }
        }


        private void GenerateMap_Click(object sender, RoutedEventArgs e)
        {
            // The size text needs two or more characters, so a one-digit size makes the button do
            // nothing.
            if (MapSizeTB.Text.Length > 1)
            {
                StateTB.Visibility = Visibility.Visible;
                StateTB.Text = Lang.Select_Map;
                NextBtn.IsEnabled = false;

                // The same button generates a map when none is shown. When one is shown, it
                // discards that map, clears World.Generating and restores the Generate label.
                if (GenMap.Visibility == Visibility.Collapsed)
                {
                    if (Generate()) // удалось сгенерировать карту
                    {
                        GenerateCountries();
                    }
                    else
                    {
                        MessageBox.Show(Lang.Too_Much_Water);
                    }
                }
                else
                {
                    World.Generating = false;
                    GenMap.Visibility = Visibility.Collapsed;
                    GenMapTB.Text = Lang.Generate;
                }
            }
        }




        /// <summary>
        /// Генерация новой карты.
        /// Сгенерировать успешно можно не всегда: когда на карте слишком много воды, суши должно быть не меньше примерно 46% карты.
        /// Возвращает успешность генерации.
        /// </summary>
        bool Generate()
        {
            int size = int.Parse(MapSizeTB.Text);

            // нарисуем реальную карту на вейбл-битмапе
            WriteableBitmap realMap = new WriteableBitmap(RealMap, null);

            World world = new World(size);

            // размер точки на реальной карте
            float pixSize = (float)480 / size;

            int landPoints = 0;

            for (int x = 0; x < size; x++) // генератор карты
            {
                for (int y = 0; y < size; y++)
                {
                    // One pixel is sampled per cell, assuming 480-pixel rows, with the pixel row
                    // taken from x and the column from y; for example, size 150 gives pixSize 3.2,
                    // so x=10, y=5 reads index 32*480+16.
                    uint pix = (uint)realMap.Pixels[(int)(x * pixSize) * 480 + (int)(y * pixSize)];
                    byte r = (byte)((pix >> 16) % 256);
                    byte g = (byte)((pix >> 8) % 256);
                    byte b = (byte)(pix % 256);

                    // A cell is sea when r + b/2 + 2g is below 120, so r=20, g=30, b=60 gives 110
                    // and is sea. The point coordinates equal the matrix indices in order: point.x
                    // is y and point.y is x.
                    world.matrix[y, x] = new PointState()
                    {
                        CurOwner = 0,

                        isSeaPoint = (r + (b / 2) + g * 2) < 120,

                        lastOwner = 0,

                        point = new TPoint()
                        {
                            x = y,
                            y = x
                        }
                    };


                    if (!world.matrix[y, x].isSeaPoint)
                    {
                        landPoints++;
                    }
                }
            }

            // The land count is set even for a rejected map. The check below needs landPoints *
            // 2.15 of at least size squared, so a side of 100 needs 4652 of 10000 cells to be
            // land.
            world.SetLandAmount(landPoints);

            // слишком много воды
            if (landPoints * 2.15 < size * size)
                return false;

            // Only an accepted map is drawn and shown, and a visible GenMap makes the next button
            // click discard it.
            WorldDrawer.DrawMap(GenMap.MapCanvas, world, false, false, false);
            GenMap.Visibility = Visibility.Visible;
            GenMapTB.Text = Lang.Another_Map;

            return true;
        }



        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // Slider values are rounded to whole numbers and saved before Game.NewGame runs.
            AppSettings.CountriesNum = (int)Math.Round(CountryNumSlider.Value);

            AppSettings.MapSize = (int)Math.Round(MapSizeSlider.Value);

            Game.NewGame();
            Game.GameType = PacketTypes.GameTypes.real;

            if (!Game.IsOnline)
            {
                App.GotoCountrySelectionPage();
            }
            else
            {
                App.GotoCreatedGamePage();
            }
        }


        /// <summary>
        /// Генерация стран.
        /// </summary>
        void GenerateCountries()
        {
            GenMap.ResetTransform();

            StateTB.Visibility = Visibility.Visible;
            StateTB.Text = Lang.Generating;
            NextBtn.IsEnabled = false;

            // The count is read on the UI thread before the worker starts, and the lambda captures
            // the parsed value.
            int countriesCount = int.Parse(CountryNumTB.Text);

            MapCreationThread = new Thread(
                new ThreadStart(

                () =>
                {
                    // не получилось создать страны на карте, например, 10 стран на маленькой карте
                    if (!Game.world.GenerateOnRealMap(countriesCount, GenMap.MapCanvas))
                        return;


                    // If GenerateOnRealMap fails, the thread just ends, leaving Next disabled and
                    // the Generating text shown. On success, the redraw and button changes are
                    // queued on the Dispatcher because page controls belong to the UI thread.
                    Dispatcher.BeginInvoke(delegate()
                    {
                        WorldDrawer.DrawMap(GenMap.MapCanvas, Game.world, false, true, true);
                        NextBtn.IsEnabled = true;
                        StateTB.Visibility = Visibility.Collapsed;
                    });
                }));


            MapCreationThread.Start();
        }



        private void PhoneApplicationPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // This clears World.Generating as the discard branch of GenerateMap_Click does, and
            // turns idle detection back on after the constructor disabled it.
            World.Generating = false;

            PhoneApplicationService phoneAppService = PhoneApplicationService.Current;

            phoneAppService.UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }

    }
}
