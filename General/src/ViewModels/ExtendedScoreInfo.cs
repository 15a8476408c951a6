/*
 * Wraps a ScoreInfo for a score list, adding a Place rank and an icon that marks the entry
 * belonging to this device.
 */
using System;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using General.LangRes;
using PacketTypes.Packets.Other;

namespace General.ViewModels
{
    public class ExtendedScoreInfo : ScoreInfo
    {
        /// <summary>
        /// Not copied from ScoreInfo, so it stays 0 until the caller assigns the rank.
        /// </summary>
        public int Place { set; get; }
        public ExtendedScoreInfo(ScoreInfo si)
        {
            playerId = si.playerId;
            playerNick = si.playerNick;
            Score = si.Score;
        }

        public Brush Semaphore
        {
            get
            {
                // Green only for the entry whose playerId matches this device's ID; every other
                // player gets grey.
                if (playerId == Utils.genUtils.DeviceID)
                {
                    return new ImageBrush { ImageSource = new BitmapImage(new Uri("/General;component/Images/Icons/GreenLight.png", UriKind.Relative)) };
                }
                return new ImageBrush { ImageSource = new BitmapImage(new Uri("/General;component/Images/Icons/GreyLight.png", UriKind.Relative)) };
            }
        }

        public override string ToString()
        {
            // Example: Place 3, nick Bob and Score 120 give "3) Bob - " plus the Scores text, a
            // space and 120.
            return Place + ") " + playerNick + " - " + Lang.Scores + " " + Score;
        }
    }
}
