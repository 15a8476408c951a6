using System;
using System.Device.Location;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using ZalnoRen;
using General.GameClasses;
using General.LangRes;
using General.OnlineGameClasses;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Net.Sockets;

namespace General
{
    public partial class App : Application
    {
        private static bool? _isTrial;
        public static bool IsTrial
        {
            get
            {
                if (_isTrial == null)
                {
                    var trilicense = new LicenseInformation();
                    _isTrial = trilicense.IsTrial();
                }
                return (bool) _isTrial;
            }
        }
		/// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }
        private static ViewModels.OnlineGameViewModel _onlineGameVM;
        public static ViewModels.OnlineGameViewModel OnlineGameVM
        {
            get
            {
                if (_onlineGameVM == null)
                {
                    _onlineGameVM = new ViewModels.OnlineGameViewModel();
                }
                return _onlineGameVM;
            }
        }

        private static ViewModels.OnlineHallViewModel _onlineHallVM;
        public static ViewModels.OnlineHallViewModel OnlineHallVM
        {
            get
            {
                if (_onlineHallVM == null)
                {
                    _onlineHallVM = new ViewModels.OnlineHallViewModel();
                }
                return _onlineHallVM;
            }
        }

        private static ViewModels.CreatedGameViewModel _createdGameVM;
        public static ViewModels.CreatedGameViewModel CreatedGameVM
        {
            get
            {
                if (_createdGameVM == null)
                {
                    _createdGameVM = new ViewModels.CreatedGameViewModel();
                }
                return _createdGameVM;
            }
        }

        private static NetworkManager _networkManager;

        public static NetworkManager NetworkManager
        {
            get
            {
                if (_networkManager == null)
                {
                    _networkManager = new NetworkManager();
                }
                return _networkManager;
            }
        }
        public static void GotoMainPage()
        {
            Goto ("/MainPage.xaml");
        }

        public static void GotoPlayersPage()
        {
            Goto("/PlayersPage.xaml");
        }

        public static void GotoRealMapPage()
        {
            Goto("/RealMapSettingsPage.xaml");
        }

        public static void GotoRandomMapPage()
        {
            Goto("/RandomMapSettingsPage.xaml");
        }

        public static void GotoGamePage()
        {
            Goto("/GamePage.xaml");
        }

        public static void GotoStatPage()
        {
            Goto("/StatPage.xaml");
        }

        public static void GotoVictoryPage()
        {
            Goto("/VictoryPage.xaml");
        }

        public static void GotoDefeatPage()
        {
            Goto("/DefeatPage.xaml");
        }

        public static void GotoOnlineHallPage()
        {
            Goto("/OnlineGameClasses/OnlineHallPage.xaml");
        }

		public static void GotoOnlinePage()
        {
            Goto("/OnlineGameClasses/OnlineGamePage.xaml");
        }

        public static void GotoCountrySelectionPage()
        {
            Goto("/CountrySelectionPage.xaml");
        }

        public static void GotoCreatedGamePage()
        {
            Goto("/OnlineGameClasses/CreatedGamePage.xaml");
        }

        private static void Goto(string path)
        {
            (Current as App).RootFrame.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    (Current as App).RootFrame.Navigate(new Uri(path, UriKind.Relative));
                }
                catch
                {
                }
            });
        }

        public void CheckTile()
        {
            try
            {
                var tile = ShellTile.ActiveTiles.First();
                if (tile != null)
                {
                    var data = new StandardTileData()
                    {
                        BackTitle = Utils.genUtils.GetRankName(-1),
                        BackBackgroundImage = new Uri(Utils.genUtils.getRankImageUri(), UriKind.Relative)
                    };
                    tile.Update(data);
                }
            }
            catch
            {
            }
        } 

        public App()
        {
            UnhandledException += Application_UnhandledException;

            if (Debugger.IsAttached)
            {
                Current.Host.Settings.EnableFrameRateCounter = true;
            }

            InitializeComponent();

            InitializePhoneApplication();
            ApplicationLifetimeObjects.Add(new Utils.XNAAsyncDispatcher(TimeSpan.FromMilliseconds(500)));
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            Utils.MusicManager.Init();
            try
            {
                Utils.genUtils.DeleteAutosaves();
                
                Api.StartSession("YOUR_FLURRY_API_KEY");
            }
            catch
            {
            }
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            Utils.MusicManager.Resume();
            try
            {
                if (!e.IsApplicationInstancePreserved)
                {
                    Utils.genUtils.LoadLastAutosave();
                }
                Api.StartSession("YOUR_FLURRY_API_KEY");
            }
            catch
            {
            }
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            Utils.MusicManager.Pause();
            try
            {
                if (GamePage.IsActive)
                {
                    Utils.genUtils.DeleteAutosaves();
                    Utils.genUtils.SaveGame("AutoSave", true);
                }
            }
            catch
            {
            }
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                Api.LogError("Unhandled error", e.ExceptionObject);
            }
            catch
            {
            }
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        #endregion
    }
}
