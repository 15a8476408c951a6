/*
 * Places ads from the ad server in an app. Banner and text ads show in a hidden web browser added
 * to the caller's grid and refresh on a timer, while full-screen ads are handed to
 * IaFullScreenDialog. DisplayAd validates its input, builds one instance held in a static field,
 * composes the fixed part of the request address, then starts display. Each request adds the cid
 * stored in cid.txt and a timestamp. Taps on ad links open in the external browser and are
 * reported to the server, after which a new ad is requested, and timed reloads are skipped while
 * another element covers the ad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;

namespace ZenveTix
{
    public class TorranorAd
    {
        /// <summary>
        /// Holds only the latest ad; each DisplayAd call replaces it and moves the app Closing
        /// handler to the new instance.
        /// </summary>
        static TorranorAd iaAd;
        private Grid userRoot;
        private Grid iaGrid;
        private WebBrowser iaWebBrowser;
        private string iaBaseRequest;
        /// <summary>
        /// Drives periodic reloads for banner and text ads; null for full-screen ads.
        /// </summary>
        private DispatcherTimer timer;
        private string sessionId;
        private string cid;
        private string aid;
        /// <summary>
        /// True until the ad grid has been added to the caller's grid.
        /// </summary>
        private bool isFirst;

        public enum IaAdType
        {
            IaAdType_Banner = 1,
            IaAdType_Text,
            IaAdType_FullScreen
        }

        public enum IaOptionalParams
        {
            Key_Age = 1,
            Key_Distribution_Id,
            Key_External_Id,
            Key_Gender,
            Key_Gps_Coordinates,
            Key_Keywords,
            Key_Location,
            Key_Msisdn
        }

        IaAdType iaAdType;

        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime)
        {   
            return DisplayAd(appId, adType, rootGrid, reloadTime, null);
        }

        public static bool DisplayAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime, Dictionary<IaOptionalParams, string> optionalParams)
        {
            // Fails with no network, a null or empty app id, an ad type outside the three values,
            // or a missing grid for banner and text ads; full-screen ads need no grid because they
            // show in a popup.
            if ((NetworkInterface.GetIsNetworkAvailable() == false) ||
                (appId == null || appId.Length <= 0) ||
                (adType != IaAdType.IaAdType_Banner && adType != IaAdType.IaAdType_FullScreen && adType != IaAdType.IaAdType_Text) ||
                (rootGrid == null && adType != IaAdType.IaAdType_FullScreen))
            {
                return false;
            }

            // Unhooking the replaced instance stops app closing from calling into it.
            if (iaAd != null)
                PhoneApplicationService.Current.Closing -= iaAd.Current_Closing;
            iaAd = new TorranorAd(appId, adType, rootGrid, reloadTime);
            
            if (iaAd == null)
                return false;

            PhoneApplicationService.Current.Closing += iaAd.Current_Closing;

            iaAd.SetBaseRequest(optionalParams);
            if (iaAd.iaBaseRequest == null || iaAd.iaBaseRequest.Length <= 0)
            {
                return false;
            }

            // Runs only after the base request is built, since every request address starts from
            // it.
            iaAd.Initialization();

            return true;
        }

        private void Current_Closing(object sender, ClosingEventArgs e)
        {
            GC.Collect();
        }

        private TorranorAd(string appId, IaAdType adType, Grid rootGrid, int reloadTime)
        {
            aid = appId;
            iaAdType = adType;
            iaBaseRequest = "";

            // Full-screen ads get no grid, timer or browser here; the dialog supplies its own.
            if (iaAdType == IaAdType.IaAdType_FullScreen)
            {
                userRoot = rootGrid;
                iaGrid = null;
                timer = null;
                iaWebBrowser = null;
            }
            else
            {
                userRoot = rootGrid;

                iaGrid = new Grid();
                iaGrid.Unloaded += iaGrid_Unloaded;

                timer = new DispatcherTimer();
                // The reload interval is clamped to 30–300 seconds, 0 means 300 and a negative
                // value means 60: 10 gives 30, 120 stays 120, 600 gives 300.
                if (reloadTime > 0)
                {
                    if (reloadTime < 30)
                    {
                        timer.Interval = TimeSpan.FromSeconds(30);
                    }
                    else if (reloadTime > 300)
                    {
                        timer.Interval = TimeSpan.FromSeconds(300);
                    }
                    else
                    {
                        timer.Interval = TimeSpan.FromSeconds(reloadTime);
                    }
                }
                else if (reloadTime == 0)
                {
                    timer.Interval = TimeSpan.FromSeconds(300);
                }
                else
                {
                    timer.Interval = TimeSpan.FromSeconds(60);
                }
                timer.Tick += OnTimerTick;

                isFirst = true;

                // Starts collapsed and one unit high so nothing shows until an ad loads;
                // LoadCompleted then makes it visible at 480 by 80.
                iaWebBrowser = new WebBrowser()
                {
                    Height = 1,
                    IsScriptEnabled = true,
                    Visibility = Visibility.Collapsed,
                };

                iaWebBrowser.Loaded += iaWebBrowser_Loaded;
                iaWebBrowser.Navigating += iaWebBrowser_Navigating;
                iaWebBrowser.LoadCompleted += iaWebBrowser_LoadCompleted;

                iaGrid.Children.Add(iaWebBrowser);
            }
        }

        /// <summary>
        /// Stops reloads when the ad grid leaves the visual tree; if it returns, the browser's
        /// Loaded handler navigates and starts the timer again.
        /// </summary>
        private void iaGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }        
        
        /// <summary>
        /// For full-screen ads, creating the dialog is enough to show it. For banner and text ads
        /// the first call only adds the ad grid to the caller's grid, and the browser's Loaded
        /// handler sends the first request; a later call on the same instance navigates and starts
        /// the timer itself.
        /// </summary>
        private void Initialization()
        {
            if (iaAdType == IaAdType.IaAdType_FullScreen)
            {
                IaFullScreenDialog iaDialog = new IaFullScreenDialog(GetRequestUrl(), aid);
                iaDialog.Closed += popup_Closed;
            }
            else
            {
                if (isFirst)
                {
                    isFirst = false;
                    userRoot.Children.Add(iaGrid);
                }
                else
                {
                    sessionId = "";
                    iaWebBrowser.Navigate(new Uri(GetRequestUrl(), UriKind.RelativeOrAbsolute));

                    timer.Start();
                }
            }
        }
        
        /// <summary>
        /// Builds the fixed part of every request address: the endpoint for the ad type, the app
        /// id, the SDK version, a po value, the device id, the screen size and the optional
        /// parameters that pass their checks.
        /// </summary>
        private void SetBaseRequest(Dictionary<IaOptionalParams, string> optionalParams)
        {
            if (iaAdType == IaAdType.IaAdType_FullScreen)
            {
                iaBaseRequest = "http://wv.adserver.example/simpleM2M/clientRequestWVFullScreenTouch?";
            }
            else if (iaAdType == IaAdType.IaAdType_Text)
            {
                iaBaseRequest = "http://wv.adserver.example/simpleM2M/clientRequestWVTextOnly?";
            }
            else
            {
                iaBaseRequest = "http://wv.adserver.example/simpleM2M/clientRequestWVBannerOnly?";
            }

            iaBaseRequest += "aid=" + this.aid;
            iaBaseRequest += @"&v=" + "2.0.1-WP-S-1.0.7";

            string keyVal = "";
            // From Key_Distribution_Id, 659 on a text ad is sent as 788, 788 on a banner or
            // full-screen ad is sent as 659, any other non-empty value is sent unchanged, and an
            // empty value adds no po at all.
            if(optionalParams != null && optionalParams.ContainsKey(IaOptionalParams.Key_Distribution_Id))
            {
                if (optionalParams.TryGetValue(IaOptionalParams.Key_Distribution_Id, out keyVal)
                     && keyVal.Length > 0)
            {
                if (keyVal.Equals("659") && iaAdType == IaAdType.IaAdType_Text)
                {
                    iaBaseRequest += @"&po=" + "788";
                }
                else if(keyVal.Equals("788") && iaAdType != IaAdType.IaAdType_Text)
                {
                    iaBaseRequest += @"&po=" + "659";
                }
                else
                {
                    iaBaseRequest += @"&po=" + keyVal;
                }
            }
            }
            else
            {
                // With no distribution id, po defaults by type: 788 for text ads, 659 otherwise.
                if (iaAdType == IaAdType.IaAdType_Text)
                {
                    iaBaseRequest += @"&po=" + "788";
                }
                else
                {
                    iaBaseRequest += @"&po=" + "659";
                }
            }

            // The device unique id, when the platform returns one, is sent Base64-encoded as hid.
            byte[] hidObj = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            if (hidObj != null && hidObj.Length > 0)
            {
                iaBaseRequest += @"&hid=" + Convert.ToBase64String(hidObj);
            }

            // Width and height come from the root visual's render size and are added only when
            // positive, so a layout not yet measured sends neither.
            if (Application.Current != null && Application.Current.RootVisual != null)
            {
           if (Application.Current.RootVisual.RenderSize.Width > 0)
            {
                iaBaseRequest += @"&w=" + Application.Current.RootVisual.RenderSize.Width.ToString();
            }
        
            if (Application.Current.RootVisual.RenderSize.Height > 0)
            {
                iaBaseRequest += @"&h=" + Application.Current.RootVisual.RenderSize.Height.ToString();
            }                                                                             
           }

            if (optionalParams != null)
            {
            // Age must be one to three characters that parse to a whole number from 1 to 119: 25
            // is sent, while 2.5, 0 and 120 are dropped. The text as given, not the parsed number,
            // goes into the address.
            if (optionalParams.ContainsKey(IaOptionalParams.Key_Age) &&
                (optionalParams.TryGetValue(IaOptionalParams.Key_Age, out keyVal) && keyVal.Length > 0 && keyVal.Length < 4))
            {
                double num;
                if (double.TryParse(keyVal, out num)
                    && (num % 1) == 0 && num > 0 && num < 120)
                {
                    iaBaseRequest += @"&a=" + keyVal;
                }
            }
            // Free-text values are escaped with Uri.EscapeDataString before they are appended.
            if (optionalParams.ContainsKey(IaOptionalParams.Key_External_Id) &&
                (optionalParams.TryGetValue(IaOptionalParams.Key_External_Id, out keyVal) && keyVal.Length > 0))
            {
                iaBaseRequest += @"&eid=" + Uri.EscapeDataString(keyVal);
            }
            if (optionalParams.ContainsKey(IaOptionalParams.Key_Gender) &&
                (optionalParams.TryGetValue(IaOptionalParams.Key_Gender, out keyVal) && keyVal.Length > 0))
            {
                // Only these six exact spellings pass; "male" in lower case, for example, is
                // dropped.
                if (keyVal.Equals("M") || keyVal.Equals("m") ||
                    keyVal.Equals("F") || keyVal.Equals("f") ||
                    keyVal.Equals("Male") || keyVal.Equals("Female"))
                {
                    iaBaseRequest += @"&g=" + keyVal;
                }
            }
            if (optionalParams.ContainsKey(IaOptionalParams.Key_Gps_Coordinates) &&
                (optionalParams.TryGetValue(IaOptionalParams.Key_Gps_Coordinates, out keyVal) && keyVal.Length > 0))
            {
                iaBaseRequest += @"&lg=" + Uri.EscapeDataString(keyVal);
            }
            if (optionalParams.ContainsKey(IaOptionalParams.Key_Keywords) &&
                (optionalParams.TryGetValue(IaOptionalParams.Key_Keywords, out keyVal) && keyVal.Length > 0))
            {
                iaBaseRequest += @"&k=" + Uri.EscapeDataString(keyVal);
            }
            if (optionalParams.ContainsKey(IaOptionalParams.Key_Location) &&
                (optionalParams.TryGetValue(IaOptionalParams.Key_Location, out keyVal) && keyVal.Length > 0))
            {
                iaBaseRequest += @"&l=" + Uri.EscapeDataString(keyVal);
            }
            if (optionalParams.ContainsKey(IaOptionalParams.Key_Msisdn) &&
                (optionalParams.TryGetValue(IaOptionalParams.Key_Msisdn, out keyVal) && keyVal.Length > 0))
            {
                iaBaseRequest += @"&mn=" + Uri.EscapeDataString(keyVal);
            }
            }

            // Only unescaped parts such as the app id and po can still hold spaces here, since
            // escaped values carry %20 instead.
            iaBaseRequest = iaBaseRequest.Replace(" ", "");
        }

        /// <summary>
        /// Adds the stored cid when cid.txt exists, then the current UTC ticks as t, so every
        /// request address differs. The cid is whatever either class last saved after a page load.
        /// </summary>
        private string GetRequestUrl()
        {
            string reqStr = this.iaBaseRequest;
            
            // cid
            using IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            if (isoFile.FileExists("cid.txt"))
            {
                using (IsolatedStorageFileStream isoStream = new IsolatedStorageFileStream("cid.txt", FileMode.Open, isoFile))
                {
                    // The whole file is read as one UTF-8 string and appended without escaping.
                    Int64 bytesLen = isoStream.Length;
                    byte[] bytes = new byte[bytesLen];
                    isoStream.Read(bytes, 0, (int)bytesLen);
                    reqStr += @"&cid=" + System.Text.Encoding.UTF8.GetString(bytes, 0, (int)bytesLen);
                }
            }

            reqStr += @"&t=" + DateTimeOffset.Now.UtcTicks.ToString();

            return reqStr;
        }

        /// <summary>
        /// Stopping first and starting at the end puts the next reload a full interval after this
        /// one. A covered ad is left as it is, and any exception from the obstruction check or
        /// navigation is ignored so the timer still restarts.
        /// </summary>
        private void ReloadAd()
        {
            timer.Stop();

            try
            {
                if (IsElementObstructed(iaWebBrowser) == false)
                {
                    sessionId = "";
                    iaWebBrowser.Navigate(new Uri(GetRequestUrl(), UriKind.RelativeOrAbsolute));
                }
            }
            catch (Exception)
            {
                // Do nothing :(
            }

            timer.Start();
        }

        /// <summary>
        /// Fires once the ad grid joins the visual tree, sending the first request and starting the
        /// reload timer.
        /// </summary>
        private void iaWebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            sessionId = "";
            iaWebBrowser.Navigate(new Uri(GetRequestUrl(), UriKind.RelativeOrAbsolute));

            timer.Start();
        }

        private void iaWebBrowser_Navigating(object sender, Microsoft.Phone.Controls.NavigatingEventArgs e)
        {          
            // Only ad requests and click reports load in the hidden browser; any other address is
            // a tap on the ad.
            if (e.Uri.ToString().Contains("clientRequest") == false && e.Uri.ToString().Contains("wvClickUpdate") == false)
            {
                //cancel the navigation
                e.Cancel = true;

                //open the uri via the external browser
                IaBrowser.OpenBrowser(e.Uri);

                //report the click, then clear the session id
                string requestStr = @"http://wv.adserver.example/simpleM2M/wvClickUpdate?" + "cn=" + aid
                    + @"&v=1&ci=" + cid + @"&s=" + sessionId + @"&ed=2|5|4|1";

                sessionId = "";

                // When this report finishes loading, LoadCompleted requests a fresh ad through
                // ReloadAd.
                iaWebBrowser.Navigate(new Uri(requestStr, UriKind.RelativeOrAbsolute));
            }
        }
        
        private void iaWebBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // A finished click report leads straight to a new ad rather than staying on screen.
            if (e.Uri.ToString().Contains("wvClickUpdate") == true)
            {
                ReloadAd();
            }
            else
            {
                try
                {
                    // Each loaded ad is sized to 480 by 80, replacing the collapsed one-unit
                    // start.
                    iaWebBrowser.Margin = new Thickness(0, 0, 0, 0);
                    iaWebBrowser.Width = 480.0;
                    iaWebBrowser.Height = 80.0;

                    iaWebBrowser.Visibility = Visibility.Visible;

                    // A non-empty cid overwrites cid.txt, the same file the full-screen dialog
                    // writes.
                    sessionId = iaWebBrowser.InvokeScript("eval", "GetIaSession();") as string;
                    cid = iaWebBrowser.InvokeScript("eval", "GetIaCid();") as string;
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
                    // The timer asks for another ad after its interval, not at once.
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Runs when a full-screen dialog closes, forcing a garbage collection.
        /// </summary>
        private void popup_Closed(object sender, EventArgs e)
        {
            GC.Collect();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            ReloadAd();
        }

        #region Helper functions
        /// <summary>
        /// Walks up the visual parents to the nearest PhoneApplicationPage and returns null if none
        /// is found; GetFrame does the same for the frame.
        /// </summary>
        private static PhoneApplicationPage GetPage(System.Windows.DependencyObject target)
        {
            System.Windows.DependencyObject parent = VisualTreeHelper.GetParent(target);
            while (parent != null && !(parent is PhoneApplicationPage))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as PhoneApplicationPage;
        }

        private static PhoneApplicationFrame GetFrame(System.Windows.DependencyObject target)
        {
            System.Windows.DependencyObject parent = VisualTreeHelper.GetParent(target);
            while (parent != null && !(parent is PhoneApplicationFrame))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as PhoneApplicationFrame;
        }

        /// <summary>
        /// Maps a frame-space rectangle into portrait coordinates so it can be hit-tested against
        /// the page. Under any landscape value other than LandscapeLeft, such as LandscapeRight, X
        /// 100, Y 0, width 480, height 80 becomes X 0, Y 800 − 100 − 480 = 220, width 80, height
        /// 480.
        /// </summary>
        private static System.Windows.Rect TransformBoundsToPortrait(System.Windows.Rect bounds, PhoneApplicationPage page)
        {
            // If the page is in PortraitOrientation no action is required. 
            if ((page.Orientation & PageOrientation.Portrait) == PageOrientation.Portrait)
                return bounds;

            // Set the bounds based on the orientation.
            System.Windows.Rect newBounds = new System.Windows.Rect();
            if (page.Orientation == PageOrientation.LandscapeLeft)
               newBounds = new System.Windows.Rect(bounds.Y, bounds.X, bounds.Height, bounds.Width);
            else
                newBounds = new System.Windows.Rect(bounds.Y, 800 - bounds.X - bounds.Width, bounds.Height, bounds.Width);

            return newBounds;
        }

        /// <summary>
        /// Hit-tests the page over the target's portrait bounds; the ad counts as covered when the
        /// first element found is neither the target nor inside it, and an empty result means not
        /// covered.
        /// </summary>
        private static bool IsElementObstructed(FrameworkElement target)
        {
            PhoneApplicationPage page = GetPage(target);

            PhoneApplicationFrame frame = GetFrame(target);
            GeneralTransform transform = target.TransformToVisual(frame);

            System.Windows.Rect bounds = TransformBoundsToPortrait(
                transform.TransformBounds(new System.Windows.Rect(0, 0, target.ActualWidth, target.ActualHeight)),
                page);

            var elements = VisualTreeHelper.FindElementsInHostCoordinates(bounds, page);
            
            return elements != null && elements.Count() > 0 && !IsElementChildOf(elements.First(), target);
        }

        /// <summary>
        /// True when element is parent itself or any descendant of it, found by walking element's
        /// visual parents up to the root.
        /// </summary>
        private static bool IsElementChildOf(DependencyObject element, DependencyObject parent)
        {
            while (element != null)
            {
                if (element == parent)
                    return true;
                element = VisualTreeHelper.GetParent(element);
            }
            return false;
        }
        #endregion
    }
}
