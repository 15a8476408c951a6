/*
 * Runs the whole app in the PhoneHost test host, from App start through MainPage, driving it with
 * the host's text commands and reading the screen dump the host prints. Saves are made through the
 * real engine and genUtils.SaveGame, so the Load panel lists genuine entries. A static trace
 * listener counts analytics calls across all the tests. Tests that change shared settings (rank
 * scores, music, user age) or the saves database put them back in finally or delete their entries
 * by name prefix. Message boxes take queued answers, and the phone tasks the app launches are read
 * from TaskLog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using General.GameClasses;
using General.SaveLoad;
using General.Utils;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using PhoneHost;
using Xunit;
using Record = General.SaveLoad.Record;

namespace General.Tests
{
    // The app from its start in the host, through MainPage as the host drives it.
    public class AppTests
    {
        /// <summary>
        /// Added once in the static constructor, so every test shares it; Count tallies trace lines
        /// that contain a text, so tests compare counts before and after rather than absolute
        /// values.
        /// </summary>
        private static readonly ZalnoRenTests.LogLines trace = new ZalnoRenTests.LogLines();
        static AppTests() { Trace.Listeners.Add(trace); }

        private App app;
        /// <summary>
        /// Screen is the host's text dump of the current page; Do sends one command such as tap,
        /// select, back or show.
        /// </summary>
        private string Screen => Program.Show(app.RootFrame);
        private void Do(string command) => Program.Do(app.RootFrame, command);

        // A saved game made as GamePage's save screen makes it, from a game set up as the map pages set it up.
        private static SaveInfo Save(string name, int year, bool isAuto = false)
        {
            // Creates the saves database on first use, then sets up a one-player 20-cell game with
            // country 1 named Tester. It starts the game and sets the year, so a loaded save can
            // be told apart by its year. Returns the newest save with that name.
            using (var sc = new SaveDataContext())
                if (!sc.DatabaseExists()) sc.CreateDatabase();
            Game.IsOnline = false;
            Game.NewGame();
            new World(20, 2, 25, new Canvas());
            Game.SetPlayers(1);
            Game.Difficulty = 2;
            Game.ResetSelections();
            Game.CalcTerrAmount();
            Game.PlayerSelectedCountry(1, "Tester");
            Game.Begin();
            Game.CurYear = year;
            genUtils.SaveGame(name, isAuto);
            using (var sc = new SaveDataContext())
                return sc.SaveInfos.Where(s => s.Name == name).OrderByDescending(s => s.Date).First();
        }

        /// <summary>
        /// Deletes every save whose name starts with the prefix, through genUtils.DeleteSave, after
        /// first collecting their IDs into a list.
        /// </summary>
        private static void DeleteSaves(string prefix)
        {
            using (var sc = new SaveDataContext())
                foreach (var id in sc.SaveInfos.Where(s => s.Name.StartsWith(prefix)).Select(s => s.ID).ToList())
                    genUtils.DeleteSave(id);
        }

        /// <summary>
        /// Takes a screen line such as "SavedGamesLB: ListBox [a | b]" and splits the part after
        /// '[' on " | ". It returns the index of the first item containing name, or -1; a select
        /// command takes that index.
        /// </summary>
        private static int IndexOf(string screenLine, string name)
        {
            var items = screenLine.Substring(screenLine.IndexOf('[') + 1).TrimEnd(']').Split(" | ");
            return Array.FindIndex(items, i => i.Contains(name));
        }

        /// <summary>
        /// Returns the first screen line that starts with the control name and a colon; First
        /// throws if that control is not on screen.
        /// </summary>
        private static string Line(string screen, string name) => screen.Split('\n').First(l => l.StartsWith(name + ":"));

        [Fact]
        public void Start_ClearsAutosavesStartsAnalytics_AndShowsRankAndExperience()
        {
            DeleteSaves("AppTest");
            // An autosave made before the start must be gone once the app has started.
            Save("AppTestAuto", 3, true);
            int scores = AppSettings.GameRankScores, sessions = trace.Count("Call StartSession.");
            AppSettings.GameRankScores = 30000;
            try
            {
                app = Program.Start();
                using (var sc = new SaveDataContext())
                    Assert.DoesNotContain(sc.SaveInfos, s => s.Name == "AppTestAuto");
                Assert.True(trace.Count("Call StartSession.") > sessions);
                Assert.Contains("== MainPage", Screen);
                Assert.Contains("Rank: TextBlock \"" + LangRes.Lang._003_rank + "\"", Screen);
                // Scores shows the current score and, after the bar, the figure the test expects
                // alongside 30000, both formatted with N0 as the screen formats them.
                Assert.Contains("Scores: TextBlock \"" + 30000.ToString("N0") + " | " + 47000.ToString("N0") + "\"", Screen);
            }
            finally { AppSettings.GameRankScores = scores; }
        }

        [Fact]
        public void MusicToggle_StopsAndStartsTheMusic_AndIsRememberedOnTheNextStart()
        {
            AppSettings.IsMusicOn = true;
            // Stopping first makes the start behave as a cold start, so the log's last entry is
            // the start's own Play.
            MediaPlayer.Stop(); // as when the app was not running
            app = Program.Start();
            Assert.StartsWith("Play", MediaPlayer.Log.Last());
            // Each Stop followed by FrameworkDispatcher.Update acts as a song ending; the test
            // expects another Play after each one.
            for (int i = 0; i < 3; i++) // a song ends, the next one plays
            {
                MediaPlayer.Stop();
                Microsoft.Xna.Framework.FrameworkDispatcher.Update();
            }
            Assert.StartsWith("Play", MediaPlayer.Log.Last());
            // Panorama item 4 holds the music switch.
            Do("select MainPanorama 4");
            Do("tap MusicCB");
            Assert.Equal("Stop", MediaPlayer.Log.Last());
            // The private static MediaStateChanged event field is null, which shows no handler is
            // left to start the next song once music is off.
            Assert.Null(typeof(MediaPlayer).GetField("MediaStateChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)); // nothing waits for a song's end
            int played = MediaPlayer.Log.Count;
            Save("AppTestMusic", 2);
            App.GotoGamePage();
            Do("show");
            Assert.Contains("== GamePage", Screen);
            Assert.Equal(played, MediaPlayer.Log.Count); // switched off stays off in a game

            // A second start reads the saved setting: the switch is off, and nothing plays until
            // it is tapped on again.
            app = Program.Start();
            Do("select MainPanorama 4");
            Assert.Contains("MusicCB: RadToggleSwitch off", Screen);
            Assert.Equal(played, MediaPlayer.Log.Count);
            Do("tap MusicCB");
            Assert.StartsWith("Play", MediaPlayer.Log.Last());
            Assert.True(AppSettings.IsMusicOn);
        }

        [Fact]
        public void Load_ListsSaves_LoadsOneIntoGamePage_RefusesTwo_DeletesAfterConfirmation()
        {
            DeleteSaves("AppTest");
            Save("AppTestOld", 4);
            Save("AppTestNew", 9);
            app = Program.Start();
            Do("select MainPanorama 2");
            string list = Line(Screen, "SavedGamesLB");
            int iNew = IndexOf(list, "AppTestNew"), iOld = IndexOf(list, "AppTestOld");
            Assert.True(iNew >= 0 && iOld >= 0);

            // SavedGamesLB takes several selections. With both saves selected, Load refuses, stays
            // on MainPage and leaves the year at 0. Selecting AppTestOld again removes it, leaving
            // AppTestNew, whose year 9 is then loaded.
            Do("select SavedGamesLB " + iNew);
            Do("select SavedGamesLB " + iOld);
            Game.CurYear = 0;
            Do("tap LoadButton");
            Assert.Contains("== MainPage", Screen);
            Assert.Equal(0, Game.CurYear);
            Do("select SavedGamesLB " + iOld);
            Do("tap LoadButton");
            Assert.Contains("== GamePage", Screen);
            Assert.Equal(9, Game.CurYear);

            Do("back"); // "really quit?" answered OK
            Do("select MainPanorama 2");
            Do("select SavedGamesLB " + iNew);
            // The first Delete gets the queued Cancel and keeps the save; the second, with no
            // answer queued, removes it from the list and the database.
            MessageBox.Answers.Enqueue(MessageBoxResult.Cancel);
            Do("tap DeleteButton");
            Assert.Contains("AppTestNew", Line(Screen, "SavedGamesLB"));
            Do("tap DeleteButton");
            list = Line(Screen, "SavedGamesLB");
            Assert.DoesNotContain("AppTestNew", list);
            using (var sc = new SaveDataContext())
                Assert.DoesNotContain(sc.SaveInfos, s => s.Name == "AppTestNew");

            // The list is read again because removing a save shifts the indices.
            Do("select SavedGamesLB " + IndexOf(list, "AppTestOld")); // the save left loads
            Do("tap LoadButton");
            Assert.Contains("== GamePage", Screen);
            Assert.Equal(4, Game.CurYear);
        }

        [Fact]
        public void HallOfFame_ListsRecordsHighestFirst_AndShowsOneWhenTapped()
        {
            // Records are added straight to the database; finally removes them by name prefix.
            using (var sc = new SaveDataContext())
            {
                if (!sc.DatabaseExists()) sc.CreateDatabase();
                foreach (var s in new[] { 900000, 950000 })
                    sc.Records.InsertOnSubmit(new Record { WinnerName = "AppTestRec" + s, Score = s, TotalCountries = 5, YearOfVictory = 12 });
                sc.SubmitChanges();
            }
            var shown = new StringWriter();
            var console = Console.Out;
            try
            {
                app = Program.Start();
                Do("select MainPanorama 3");
                string list = Line(Screen, "RecordsLB");
                int high = IndexOf(list, "AppTestRec950000"), low = IndexOf(list, "AppTestRec900000");
                Assert.True(high >= 0 && high < low);
                // The host writes message boxes to Console, so output is captured only around the
                // tap on the lower record.
                Console.SetOut(shown);
                Do("select RecordsLB " + low);
            }
            finally
            {
                Console.SetOut(console);
                using (var sc = new SaveDataContext())
                {
                    foreach (var r in sc.Records.Where(r => r.WinnerName.StartsWith("AppTestRec")).ToList())
                        sc.Records.DeleteOnSubmit(r);
                    sc.SubmitChanges();
                }
            }
            // The tapped record's box shows its name, score and year, each on its own line.
            Assert.Contains("[MessageBox] AppTestRec900000\n" + LangRes.Lang.Scores + " 900000\n" + LangRes.Lang.Year + " 12", shown.ToString());
        }

        [Fact]
        public void RateBuyAndSocialLinks_OpenTheirPagesAndLogTheirEvents_BuyOnlyInTrial()
        {
            app = Program.Start();
            int tasks = TaskLog.Shown.Count;
            Do("tap Rate");
            Do("tap Buy");
            Do("select MainPanorama 1");
            Do("tap FacebookIm");
            Do("tap SocButton");
            Assert.Contains("SocWindow.TwitterIm", Screen);
            Do("tap SocWindow.TwitterIm");
            Do("tap SocButton");
            Do("back");
            Assert.Contains("== MainPage", Screen);
            Assert.DoesNotContain("SocWindow.", Screen);
            var opened = TaskLog.Shown.Skip(tasks).ToList();
            // Rate and Buy open the store review and detail tasks, and the Facebook image and the
            // social window's Twitter image open the browser. The second SocButton tap and back
            // close the window, so no SocWindow control is left on screen.
            var expected = new[] { "MarketplaceReviewTask.Show", "MarketplaceDetailTask.Show", "WebBrowserTask.Show uri=http://m.facebook.com/", "WebBrowserTask.Show uri=https://twitter.com/" };
            Assert.Equal(expected.Length, opened.Count);
            // Zip pairs each expected prefix with the task opened in the same position, so the
            // order matters.
            Assert.All(expected.Zip(opened), e => Assert.StartsWith(e.First, e.Second));
            Assert.True(trace.Count("LogEvent. Name:ToFacebook.") > 0 && trace.Count("LogEvent. Name:ToTwitter.") > 0);
        }

        [Fact]
        public void RulesAndHelp_LeadToTheirPages()
        {
            app = Program.Start();
            Do("select MainPanorama 1");
            Do("tap Rules");
            Assert.Contains("== RulesPage (/Help/RulesPage.xaml)", Screen);
            Do("back");
            Do("tap Help");
            Assert.Contains("== InfoHelp (/InfoHelp.xaml)", Screen);
        }

        [Fact]
        public void PlayOnline_AsksTheAgeFirst_RefusingKeepsOnlinePlayOff()
        {
            // A stored server address and an age of -1 make the online button ask for the age
            // first.
            IsolatedStorageSettings.ApplicationSettings["LastServerIP"] = "127.0.0.1";
            int age = AppSettings.UserAge;
            AppSettings.UserAge = -1;
            try
            {
                app = Program.Start();
                // Cancel on the age prompt keeps the app on MainPage with online play off; the
                // test expects 10 stored as the age afterwards.
                MessageBox.Answers.Enqueue(MessageBoxResult.Cancel);
                Do("tap Online");
                Assert.Contains("== MainPage", Screen);
                Assert.False(Game.IsOnline);
                Assert.Equal(10, AppSettings.UserAge);
            }
            finally { AppSettings.UserAge = age; }
        }

        [Fact]
        public void LeavingMidGame_Autosaves_AndComingBackRestoresIt()
        {
            DeleteSaves("AppTest");
            app = Program.Start();
            Save("AppTestPlaying", 6);
            App.GotoGamePage();
            Do("show");
            Assert.Contains("== GamePage", Screen);

            // Deactivated is expected to autosave the running game. Clearing world and year mimics
            // the process ending, and Activated with false must then load that autosave back.
            PhoneApplicationService.Current.RaiseDeactivated();
            Game.world = null; // the phone ends the app in the background
            Game.CurYear = 0;
            PhoneApplicationService.Current.RaiseActivated(false);
            try
            {
                Assert.NotNull(Game.world);
                Assert.Equal(6, Game.CurYear);
            }
            finally
            {
                // Removes the autosave and the test save so later starts do not see them.
                genUtils.DeleteAutosaves();
                DeleteSaves("AppTest");
            }
        }
    }
}
