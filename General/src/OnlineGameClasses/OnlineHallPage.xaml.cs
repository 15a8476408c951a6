/*
 * Shows the online hall from the shared App.OnlineHallVM. The category list is filled once from
 * Selectors, and each navigation here copies the category, nick, state, player count, chat, games
 * and top scores into the controls. After that, ViewModel_PropertyChanged updates only the control
 * tied to the named property. Tapping a game asks to join it; the create buttons reset
 * App.CreatedGameVM, flag it as creator and open a map page. Back disconnects and clears
 * Game.IsOnline.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using General.GameClasses;
using General.ViewModels;

namespace General.OnlineGameClasses
{
    /// <summary>
    /// The online hall on App.OnlineHallVM: the games (All / My / Created), players online, the
    /// nick, top scores and chat; join a game by tapping it, or create one on a map page.
    /// </summary>
    public partial class OnlineHallPage : PhoneApplicationPage
    {
        private OnlineHallViewModel viewModel = App.OnlineHallVM;

        public OnlineHallPage()
        {
            InitializeComponent();
            DataContext = viewModel;
            // Filled in the constructor, so the categories are added once per page instance, not
            // on every navigation.
            foreach (var selector in viewModel.Selectors)
                CategoryLB.Items.Add(selector);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Setting the selection from code can raise CategoryLB_SelectionChanged, which writes
            // the same value back.
            CategoryLB.SelectedItem = viewModel.SelectedCategory;
            NickTB.Text = viewModel.PlayerNick;
            viewModel.Activate(Dispatcher);
            // These fields are read after Activate, so they show whatever it has set.
            StateTB.Text = viewModel.State;
            PlayersOnlineTB.Text = viewModel.PlayersOnline;
            ChatTB.Text = viewModel.Chat;
            GamesLB.ItemsSource = viewModel.SelectedGamesList;
            TopScoresLB.ItemsSource = viewModel.TopScores;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            viewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored; GamesCountTB is set only here, never in
            // OnNavigatedTo.
            switch (e.PropertyName)
            {
                case "State": StateTB.Text = viewModel.State; break;
                case "PlayersOnline": PlayersOnlineTB.Text = viewModel.PlayersOnline; break;
                case "Chat": ChatTB.Text = viewModel.Chat; break;
                case "PlayerNick": NickTB.Text = viewModel.PlayerNick; break;
                case "TotalGamesCount": GamesCountTB.Text = viewModel.TotalGamesCount + ""; break;
                case "SelectedGamesList": GamesLB.ItemsSource = viewModel.SelectedGamesList; break;
                case "TopScores": TopScoresLB.ItemsSource = viewModel.TopScores; break;
            }
        }

        private void CategoryLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, as when the list is cleared, is not passed on.
            if (CategoryLB.SelectedItem != null)
                viewModel.SelectedCategory = (string)CategoryLB.SelectedItem;
        }

        private void GamesLB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var game = GamesLB.SelectedItem as ExtendedGameInfo;
            if (game == null)
                return;
            // Clearing the selection lets the same game be tapped again; the handler runs again
            // with a null item and returns early.
            GamesLB.SelectedItem = null;
            viewModel.SendJoinGame(game);
        }

        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.AskGames();
        }

        private void CreateRandomBtn_Click(object sender, RoutedEventArgs e)
        {
            // The room view model is reset and flagged as creator before the map page opens.
            App.CreatedGameVM.Reset();
            App.CreatedGameVM.IsCreator = true;
            App.GotoRandomMapPage();
        }

        private void CreateRealBtn_Click(object sender, RoutedEventArgs e)
        {
            App.CreatedGameVM.Reset();
            App.CreatedGameVM.IsCreator = true;
            App.GotoRealMapPage();
        }

        private void NickBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.PlayerNick = NickTB.Text;
            // Read back, so the box shows the nick the view model kept, which may differ from what
            // was typed.
            NickTB.Text = viewModel.PlayerNick;
        }

        private void SendBtn_Click(object sender, RoutedEventArgs e)
        {
            viewModel.SendChatMessage(ChatMessageTB.Text);
            ChatMessageTB.Text = "";
        }

        private void PhoneApplicationPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            // Back is cancelled and handled here: disconnect, leave online mode, go to the main
            // page.
            e.Cancel = true;
            viewModel.Disconnect();
            Game.IsOnline = false;
            App.GotoMainPage();
        }
    }
}
