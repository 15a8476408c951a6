/*
 * Wraps a GameInfo for display in a WPF list. The constructor copies the listed GameInfo members
 * into the base properties, Semaphore turns the user's state into a traffic-light icon brush, and
 * ToString builds the one-line summary text.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using PacketTypes;
using General.LangRes;

namespace General.ViewModels
{
    public class ExtendedGameInfo : GameInfo
    {
        /// <summary>
        /// Takes a snapshot of gi's values at construction, so later changes to gi's members are
        /// not seen here.
        /// </summary>
        public ExtendedGameInfo(GameInfo gi)
        {
            TimeLimit = gi.TimeLimit;
            Id = gi.Id;
            MapSize = gi.MapSize;
            CreatorNick = gi.CreatorNick;
            JoinedPlayersNum = gi.JoinedPlayersNum;
            CountriesNum = gi.CountriesNum;
            CurrentTurn = gi.CurrentTurn;
            Password = gi.Password;
            Type = gi.Type;
            userState = gi.userState;
        }
        
        public Brush Semaphore
        {
            // Builds a new brush on every read; any state other than the three handled falls
            // through to null, leaving the bound target without a brush.
            get
            {
                switch (userState)
                {
                    case UserState.notJoin:
                        {
                            return new ImageBrush { ImageSource = new BitmapImage(new Uri("/General;component/Images/Icons/GreyLight.png", UriKind.Relative)) };
                        }
                    case UserState.Moved:// green light
                        {
                            return new ImageBrush { ImageSource = new BitmapImage(new Uri("/General;component/Images/Icons/GreenLight.png", UriKind.Relative)) };
                        }
                    case UserState.notMoved:// red light
                        {
                            return new ImageBrush { ImageSource = new BitmapImage(new Uri("/General;component/Images/Icons/RedLight.png", UriKind.Relative)) };
                        }
                }
                return null;
            }
        }

        public override string ToString()
        {
            // Example: creator Ann, 2 of 4 joined and map size 100 gives "Ann(2/4) 100" followed
            // by the sq_mi text; a turn of 0 or less adds no year part, and a time limit outside
            // the three cases adds nothing.
            string ret = CreatorNick + "(" + JoinedPlayersNum + "/" + CountriesNum + ") " + MapSize + Lang.sq_mi;
            if (CurrentTurn > 0)
                ret += " - " + CurrentTurn + " " + Lang.Year;
            switch (TimeLimit)
            {
                case TimeLimits.nolimit:
                    ret += " - " + Lang._023_NoLimit;
                    break;
                case TimeLimits.oneMin:
                    ret += " - " + Lang._021_1min;
                    break;
                case TimeLimits.fiveMin:
                    ret += " - " + Lang._022_5min;
                    break;
            }
            return ret;
        }
    }
}
