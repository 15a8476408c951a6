/*
 * Drives the app in the PhoneHost test host and checks its ads and its forum feed. The ad tests
 * walk from MainPage through the new-game pages to GamePage. They then use reflection on private
 * fields and delegates of the ad controls to fire a load handler or the refresh timer, switch the
 * trial license off, or insert a failing ad provider. The forum test serves an RSS body from a
 * local TCP listener and routes the app's web requests to it as a proxy. It checks the listed
 * items, the opened link, the page state kept over navigation, and what happens on bad or failed
 * loads. Tests that change shared static state put it back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel.Syndication;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using PhoneHost;
using Xunit;
using ZenveTix;

namespace General.Tests
{
    public class AdsForumTests
    {
        /// <summary>
        /// Two-item RSS feed that the local server returns; the forum test expects its titles in
        /// this order and its raw text kept in the page state.
        /// </summary>
        private const string Feed = "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>Forum</title><link>http://www.gamesite.example/</link><description>d</description>"
            + "<item><title>First topic</title><link>http://www.gamesite.example/t/1</link></item>"
            + "<item><title>Second topic</title><link>http://www.gamesite.example/t/2</link></item></channel></rss>";

        /// <summary>
        /// Taps through the new-game flow (new game, random map, generate, next, next country,
        /// confirm) and asserts that GamePage was reached, so every ad test starts on a fresh game
        /// screen.
        /// </summary>
        private static PhoneApplicationFrame ToGamePage()
        {
            var frame = Program.Start().RootFrame;
            foreach (var c in new[] { "tap New", "tap RandomMapBtn", "tap GenerateMapBtn", "tap NextBtn", "tap NextCountryBtn", "tap ConfirmButton" })
                Program.Do(frame, c);
            Assert.Contains("== GamePage", Program.Show(frame));
            return frame;
        }

        /// <summary>
        /// GamePage's element named Ads holds its own LayoutRoot grid; ad providers add their
        /// controls to it, such as a browser inside a child Grid.
        /// </summary>
        private static Grid AdRoot(PhoneApplicationFrame frame) => (Grid)((FrameworkElement)((FrameworkElement)frame.Content).FindName("Ads")).FindName("LayoutRoot");

        [Fact]
        public void TrialGamePageShowsBannerRequestWithStoredIdAndReloadsIt()
        {
            // A cid.txt in isolated storage supplies the id that the banner request carries as
            // cid; finally deletes it so later tests start without it.
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            using (var s = store.CreateFile("cid.txt")) s.Write(Encoding.UTF8.GetBytes("cid42"));
            try
            {
                var root = AdRoot(ToGamePage());
                // Single requires exactly one browser across the child grids, so a second ad
                // request would fail the test.
                var browser = root.Children.OfType<Grid>().SelectMany(g => g.Children.OfType<WebBrowser>()).Single();
                var first = browser.Source.ToString();
                Assert.StartsWith("http://wv.adserver.example/simpleM2M/clientRequestWVBannerOnly?aid=YOUR_TORRANOR_APP_ID", first);
                Assert.Contains("&cid=cid42", first);
                // A loaded page whose script gives no ids is shown, not asked for again at once.
                var loaded = (System.Windows.Navigation.LoadCompletedEventHandler)typeof(WebBrowser).GetField("LoadCompleted", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(browser);
                loaded(browser, new System.Windows.Navigation.NavigationEventArgs(null, browser.Source));
                Assert.Equal(first, browser.Source.ToString());

                // The refresh timer lives on TorranorAd's static iaAd instance; both fields are
                // private, so reflection reaches them.
                var timer = (DispatcherTimer)typeof(TorranorAd).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(typeof(TorranorAd).GetField("iaAd", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
                Assert.Equal(TimeSpan.FromSeconds(30), timer.Interval);
                // Setting Due to zero and pumping the dispatcher makes the timer fire now instead
                // of after 30 seconds; the test expects a new request address that still asks for
                // the banner.
                timer.Due = TimeSpan.Zero;
                Dispatcher.UI.DoEvents();
                Assert.NotEqual(first, browser.Source.ToString());
                Assert.Contains("clientRequestWVBannerOnly?aid=YOUR_TORRANOR_APP_ID", browser.Source.ToString());
            }
            finally
            {
                store.DeleteFile("cid.txt");
            }
        }

        [Fact]
        public void PaidShowsNoAdsAndNoBuyButton()
        {
            // Both the license's static trial flag and App's cached _isTrial are set; clearing the
            // cache to null makes App read the flag again on the next start. Finally restores both
            // because the other tests expect a trial.
            var trial = typeof(Microsoft.Phone.Marketplace.LicenseInformation).GetField("trial", BindingFlags.NonPublic | BindingFlags.Static);
            var cached = typeof(App).GetField("_isTrial", BindingFlags.NonPublic | BindingFlags.Static);
            trial.SetValue(null, false);
            cached.SetValue(null, null);
            try
            {
                var frame = Program.Start().RootFrame;
                // In paid mode the main page shows no Buy entry, and on GamePage the Ads element
                // is collapsed with no child Grid, so no banner request is made.
                Assert.DoesNotContain("Buy:", Program.Show(frame));
                frame = ToGamePage();
                var ads = (FrameworkElement)((FrameworkElement)frame.Content).FindName("Ads");
                Assert.Equal(Visibility.Collapsed, ads.Visibility);
                Assert.Empty(AdRoot(frame).Children.OfType<Grid>()); // no ad request in a browser
            }
            finally
            {
                trial.SetValue(null, true);
                cached.SetValue(null, null);
            }
        }

        [Fact]
        public void AProviderThatFailsIsDroppedAndTheNextOneShown()
        {
            Program.Start();
            // AdHell is built directly rather than through a page; its private AdsList holds the
            // provider delegates that ShowRandomAd picks from.
            var ads = new UI.AdHell();
            var list = (List<UI.ShowAdDelegate>)typeof(UI.AdHell).GetField("AdsList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ads);
            int tries = 0;
            // The inserted provider throws on each of its first four calls. The test expects tries
            // to stay at 1: after one failure the provider is dropped rather than retried, and an
            // AdControl from another provider ends up in LayoutRoot.
            list.Insert(0, () => { if (++tries < 5) throw new InvalidOperationException("adding the control failed"); });
            typeof(UI.AdHell).GetMethod("ShowRandomAd", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ads, null);
            Dispatcher.UI.DoEvents();
            Assert.Equal(1, tries);
            Assert.Contains(((Grid)ads.FindName("LayoutRoot")).Children, c => c is Microsoft.Advertising.Mobile.UI.AdControl);
        }

        [Fact]
        public void DisplayAdRefusesWithoutAppIdOrGrid()
        {
            Program.Start();
            // DisplayAd returns false when the app id is null or empty, or when there is no grid
            // to put the ad in.
            Assert.False(TorranorAd.DisplayAd(null, TorranorAd.IaAdType.IaAdType_Banner, new Grid(), 30));
            Assert.False(TorranorAd.DisplayAd("", TorranorAd.IaAdType.IaAdType_Banner, new Grid(), 30));
            Assert.False(TorranorAd.DisplayAd("app", TorranorAd.IaAdType.IaAdType_Text, null, 30));
        }

        [Fact]
        public void FullScreenDialogOpensClickOpensBrowserAndSkipCloses()
        {
            Program.Start();
            const string request = "http://wv.adserver.example/simpleM2M/clientRequestWVFullScreenTouch?aid=app";
            (Popup, WebBrowser) Open(IaFullScreenDialog d) => ((Popup)Field(d, "popup"), (WebBrowser)Field(d, "webBrowser"));
            object Field(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

            var (popup, browser) = Open(new IaFullScreenDialog(request, "app"));
            Assert.True(popup.IsOpen);
            Assert.Equal(request, browser.Source.ToString());
            // Navigating the dialog's browser to any address other than the skip one counts as a
            // click. The test expects that address opened in WebBrowserTask, a click report sent
            // with cn set to the app id, and the popup closed.
            browser.Navigate(new Uri("http://shop.example/offer")); // a tap on the ad's link
            Assert.Equal("WebBrowserTask.Show uri=http://shop.example/offer", TaskLog.Shown.Last());
            Assert.Contains("wvClickUpdate?cn=app", browser.Source.ToString());
            Assert.False(popup.IsOpen);

            var dialog = new IaFullScreenDialog(request, "app");
            bool closed = false;
            dialog.Closed += (s, e) => closed = true;
            (popup, browser) = Open(dialog);
            int tasks = TaskLog.Shown.Count;
            // A navigation to the skip address raises Closed and opens no task, so the task count
            // stays the same.
            browser.Navigate(new Uri("http://wv.adserver.example/torranor-skip")); // a tap on skip
            Assert.True(closed);
            Assert.Equal(tasks, TaskLog.Shown.Count);
        }

        [Fact]
        public void ForumListsServedFeedOpensLinkKeepsListOnBackAndWhenLoadFails()
        {
            string body = Feed;
            var requests = new List<string>();
            // Port 0 lets the system pick a free port; it is read back from LocalEndpoint to build
            // the proxy address.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A background thread acts as a minimal HTTP server. For each connection it records
            // the request line, reads headers up to the empty line, answers 200 with the current
            // value of body, and closes. Stopping the listener in finally makes AcceptTcpClient
            // throw SocketException, which ends the loop.
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream);
                            lock (requests) requests.Add(reader.ReadLine());
                            while (reader.ReadLine() is { Length: > 0 }) { }
                            var content = Encoding.UTF8.GetBytes(body);
                            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n"));
                            stream.Write(content);
                        }
                }
                catch (SocketException) { } // stopped
            }) { IsBackground = true }.Start();

            var frame = Program.Start().RootFrame;
            var page = (MainPage)frame.Content;
            var list = (ListBox)page.FindName("feedListBox");
            // Load taps the load button and pumps the dispatcher in 100 ms steps, up to 50 times,
            // until done returns true. It then pumps 300 ms more so the app finishes handling the
            // response.
            void Load(Func<bool> done)
            {
                Program.Do(frame, "tap loadFeedButton");
                for (int i = 0; i < 50 && !done(); i++) Dispatcher.UI.RunUntilIdle(TimeSpan.FromMilliseconds(100));
                Dispatcher.UI.RunUntilIdle(TimeSpan.FromMilliseconds(300));
            }
            try
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
                Load(() => list.Items.Count > 0);
                // Because the request goes through a proxy, its request line carries the full feed
                // address.
                Assert.Equal("GET http://www.gamesite.example/index.php/en/forum/rss?format=feed HTTP/1.1", requests.Single());
                Assert.Equal(new[] { "First topic", "Second topic" }, list.Items.Cast<SyndicationItem>().Select(i => i.Title.Text));

                // Selecting item 1 opens the second topic's link. Going to Help and back must
                // return the same page instance, with its list and stored feed kept.
                Program.Do(frame, "select feedListBox 1");
                Assert.Equal("WebBrowserTask.Show uri=http://www.gamesite.example/t/2", TaskLog.Shown.Last());
                Program.Do(frame, "tap Help");
                Program.Do(frame, "back");
                Assert.Same(page, frame.Content);
                Assert.Equal(2, list.Items.Count);
                Assert.Equal(Feed, page.State["feed"]);

                // A body that is not RSS is still fetched, as the second request shows, but the
                // list and the stored feed keep the first feed.
                body = "not a feed";
                Load(() => requests.Count == 2);
                Assert.Equal(2, requests.Count);
                // With the proxy on a loopback port that nothing here listens on, the load fails.
                // done never becomes true, so Load pumps for its full time, and the list is left
                // as it was.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
                Load(() => false);
                Assert.Equal(2, list.Items.Count);
                Assert.Equal(Feed, page.State["feed"]);
            }
            finally
            {
                // Later tests get the same unreachable proxy, and stopping the listener ends the
                // server thread.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
                listener.Stop();
            }
        }
    }
}
