/*
 * Shows one country as a list row. Flag, name and colour are set once from the ID at construction,
 * while territory count, population and an emotion face are refreshed by Update. The control keeps
 * only the ID, not the country: each access looks the country up in the game world, so Update
 * always reads the current state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using General.GameClasses;
using System;
using System.Windows.Media.Imaging;
using General.LangRes;
using General.Utils;

namespace General.UI
{
    public partial class CountryItem : UserControl
    {
        /// <summary>
        /// Fifteen faces in five moods (Angry, Bad, Normal, Good, Happy), three each. The AI's
        /// emoticon id indexes this array directly, so it has to fall between 0 and 14.
        /// </summary>
        private static Brush[] EmotionBrushes = new Brush[]{
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Angry1.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Angry2.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Angry3.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Bad1.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Bad2.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Bad3.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Normal1.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Normal2.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Normal3.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Good1.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Good2.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Good3.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Happy1.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Happy2.png", UriKind.Relative))},
        new ImageBrush(){ ImageSource = new BitmapImage(new Uri("/Images/smile/Happy3.png", UriKind.Relative))}};
        private int countryID;
        public Country country
        {
            // Looked up on every access, so the world's current entry is returned rather than a
            // copy taken at construction.
            get { return Game.world.Countries[countryID]; }
        }

        public CountryItem(int ID)
        {
            InitializeComponent();
            countryID = ID;
            CountryFlagRect.Fill = genUtils.GetCountryFlag(ID);
            CountryNameTB.Text = genUtils.GetCountryName(ID);
            CountryColorRect.Fill = genUtils.GetCountryColor(ID);
            // Fills the changing fields right away, so the row shows data before it is loaded.
            Update();            
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Skips the refresh when the world holds no country for this ID; the constructor's
            // Update call has no such check.
            if (country == null)
                return;
            Update();
        }

        public void Update()
        {
            TerrTB.Text = country.TerrQuantity + "";
            HumTB.Text = country.Eco.Population + "";
            // The face is chosen by this country's AI with respect to the current player's
            // country.
            Smile.Fill = EmotionBrushes[country.ai.GetEmoticonId(Game.CurCountry.ID)];
        }
    }
}
