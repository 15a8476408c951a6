/*
 * Shows a full-screen ad in a popup that holds a script-enabled web browser. The constructor opens
 * the popup, and the browser's Loaded event navigates to the request address. After each page
 * loads, script calls read a session id and a cid, and a non-empty cid is saved to cid.txt, where
 * TorranorAd.GetRequestUrl reads it for later requests. Any other address the page opens counts as
 * a click: it goes to the external browser and a click report loads in its place. A skip or
 * click-report address, or a failed script call, closes the popup and raises Closed.
 */
using System;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;

namespace ZenveTix
{
    public class IaFullScreenDialog
    {
        /// <summary>
        /// Raised from the popup's Closed event, whichever path closed it; TorranorAd responds with
        /// a garbage collection.
        /// </summary>
        public event EventHandler Closed;
        Popup popup;
        WebBrowser webBrowser;
        string requestUrl;
        /// <summary>
        /// Read from the loaded page; reset to empty on the first navigation and after each click
        /// report is built.
        /// </summary>
        string sessionId;
        string cid;
        string aid;
        
        private void NotifyClosed(EventArgs e)
        {
            if (Closed != null)
                Closed(this, e);
        }

        public IaFullScreenDialog(string url, string appId)
        {
            requestUrl = url;
            aid = appId;

            Size size = Application.Current.RootVisual.RenderSize;
            popup = new Popup();

            popup.Closed += new EventHandler(popup_Closed);

            StackPanel panel = new StackPanel();            

            webBrowser = new WebBrowser()
            {
                Height = size.Height,
                Width = size.Width,
                IsScriptEnabled = true,
            };

            webBrowser.Loaded += webBrowser_Loaded;
            webBrowser.Navigating += webBrowser_Navigating;
            webBrowser.LoadCompleted += webBrowser_LoadCompleted;

            Grid grid = new Grid();
            grid.Margin = new Thickness(0, 0, 0, 0);
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1.0, GridUnitType.Star) });
            Grid.SetRow(webBrowser, 0);
            grid.Children.Add(webBrowser);            
            panel.Children.Add(grid);
            panel.Width = size.Width;
            // With the system tray shown, the height loses 30 and the panel moves down by 30 so
            // the browser sits below the tray; a height of 800 becomes 770.
            if (SystemTray.IsVisible)
            {
                size.Height = size.Height - 30;
                webBrowser.Height = size.Height;
                panel.Margin = new Thickness(0, 30, 0, 0);
            }
            else
            {
                panel.Margin = new Thickness(0, 0, 0, 0);
            }
            panel.Height = size.Height;

            popup.Child = panel;
            // Constructing the dialog is enough to show it, because the popup opens here.
            popup.IsOpen = true;
        }

        private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (e.Uri.ToString().Contains("torranor-skip")
                || e.Uri.ToString().Contains("wvClickUpdate"))
            {
                popup.IsOpen = false;
            }
            else
            {
                try
                {
                    // If either script call throws, the catch closes the popup instead of leaving
                    // an ad with no session.
                    sessionId = webBrowser.InvokeScript("eval", "GetIaSession();") as string;
                    cid = webBrowser.InvokeScript("eval", "GetIaCid();") as string;
                    if (cid != null && cid.Length > 0)
                    {
                        using IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cid);
                        using (IsolatedStorageFileStream stream = isoFile.CreateFile("cid.txt"))
                        {
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    popup.IsOpen = false;
                }
            }
        }

        void popup_Closed(object sender, EventArgs e)
        {
            NotifyClosed(e);
        }

        void webBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            sessionId = "";
            webBrowser.Navigate(new Uri(requestUrl, UriKind.RelativeOrAbsolute));
        }

        void webBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            // Ad requests, skip and click-report addresses load in place; every other address is
            // treated as a tap on the ad.
            if (!e.Uri.ToString().Contains("clientRequest") 
                && !e.Uri.ToString().Contains("torranor-skip")
                && !e.Uri.ToString().Contains("wvClickUpdate"))
            {
                e.Cancel = true;
                IaBrowser.OpenBrowser(e.Uri);

                // A cid or session id that is still null adds nothing after its key, since string
                // concatenation treats null as empty.
                string requestStr = @"http://wv.adserver.example/simpleM2M/wvClickUpdate?" + "cn=" + aid
                    + @"&v=1&ci=" + cid + @"&s=" + sessionId + @"&ed=2|5|4|1";

                sessionId = "";
                // This navigation raises Navigating again with a click-report address, and the
                // check below then closes the popup.
                webBrowser.Navigate(new Uri(requestStr, UriKind.RelativeOrAbsolute));
            }
            if (e.Uri.ToString().Contains("torranor-skip")
                || e.Uri.ToString().Contains("wvClickUpdate"))
            {
                popup.IsOpen = false;
            }
        }        
    }
}
