/*
 * Shows the room of a created online game from the shared App.CreatedGameVM: every text field is
 * rewritten on any property change, and the map is redrawn when a game is joined. Handlers are
 * attached in OnNavigatedTo and detached in OnNavigatedFrom. Activate gets this page's Dispatcher
 * before the first UpdateUI. Leaving by the button or by Back calls SendGameLeave and returns to
 * the hall.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using General.GameClasses;
using General.ViewModels;

namespace General.OnlineGameClasses
{
    /// <summary>
    /// The room of a created online game on App.CreatedGameVM: its map and settings, the players
    /// as they join and leave, Start for the host, Leave and chat.
    /// </summary>
    public partial class CreatedGamePage : PhoneApplicationPage
    {
        /// <summary>
        /// Taken from App once, at construction; the hall page resets this same instance before a
        /// new game is created.
        /// </summary>
        private CreatedGameViewModel viewModel = App.CreatedGameVM;

        public CreatedGamePage()
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            viewModel.GameJoined += ViewModel_GameJoined;
            viewModel.Activate(Dispatcher);
            UpdateUI();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Detaching stops the long-lived view model from touching this page's controls after
            // it is left.
            viewModel.PropertyChanged -= ViewModel_PropertyChanged;
            viewModel.GameJoined -= ViewModel_GameJoined;
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            DrawMap();
        }

        void ViewModel_GameJoined(object sender)
        {
            DrawMap();
            UpdateUI();
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateUI();
        }

        private void DrawMap()
        {
            // Prefers the world held for this game and falls back to Game.world; with neither,
            // nothing is drawn.
            World world = viewModel.world ?? Game.world;
            if (world != null)
                WorldDrawer.DrawMap(GenMap.MapCanvas, world, false, true, true);
        }

        private void UpdateUI()
        {
            StateTB.Text = viewModel.State;
            CreatorTB.Text = viewModel.CreatorNick;
            MapSizeTB.Text = viewModel.MapSize + "";
            CountriesTB.Text = viewModel.CountriesNum + "";
            GameTypeTB.Text = viewModel.GameType;
            TimeLimitTB.Text = viewModel.TimeLimit;
            PlayersLB.ItemsSource = viewModel.Players;
            // Only the host gets the Start button; for other players it is collapsed.
            StartBtn.Visibility = viewModel.IsHost ? Visibility.Visible : Visibility.Collapsed;
            ChatTB.Text = viewModel.Chat;
        }

        private void StartBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.StartGame();
        }

        private void LeaveBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.SendGameLeave();
            App.GotoOnlineHallPage();
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // Back is cancelled so that it goes the same way as the Leave button, with
            // SendGameLeave called before the hall is opened.
            e.Cancel = true;
            LeaveBtn_Click(null, null);
        }

        private void SendBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.SendChatMessage(ChatMessageTB.Text);
            // The input box is cleared once the text is handed to the view model.
            ChatMessageTB.Text = "";
        }
    }
}
