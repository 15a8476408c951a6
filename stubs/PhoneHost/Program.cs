// Part of the plain stand-in of the Windows Phone platform: the device's part, which starts the app as the phone does and shows it as text.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;

namespace PhoneHost
{
    public static class Program
    {
        private static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(300);

        public static int Main(string[] args)
        {
            var ui = Dispatcher.UI;
            var app = Start();
            Console.Write(Show(app.RootFrame));

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string l;
                while ((l = Console.ReadLine()) != null) lines.Add(l);
                lines.Add("quit");
            }) { IsBackground = true }.Start();

            while (true)
            {
                string line = null;
                ui.Run(() => lines.TryTake(out line));
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "quit")
                {
                    PhoneApplicationService.Current.RaiseClosing();
                    return 0;
                }
                if (!Do(app.RootFrame, words))
                {
                    Console.WriteLine("(the application closed)");
                    PhoneApplicationService.Current.RaiseClosing();
                    return 0;
                }
                try
                {
                    Console.Write(Show(app.RootFrame));
                }
                catch (Exception e)
                {
                    Console.WriteLine("! " + e.Message);
                }
            }
        }

        // Starts the app as the phone does: in its install folder, Launching raised, on the manifest's start page.
        // Web requests go to the proxy that http_proxy names, else to one on this machine: nothing leaves it.
        public static General.App Start()
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("http_proxy")))
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:8080");
            // The game server is the stand-in on this machine unless a run says otherwise (never the address in the code).
            var settings = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings;
            if (!settings.Contains("LastServerIP"))
            {
                settings["LastServerIP"] = "127.0.0.1";
                settings.Save();
            }
            var app = new General.App();
            app.StartServices();
            PhoneApplicationService.Current.RaiseLaunching();
            app.RootFrame.Navigate(new Uri("/" + StartPage(), UriKind.Relative));
            Dispatcher.UI.RunUntilIdle(Settle);
            return app;
        }

        // Runs one command line as the host reads it and lets the app settle; false when the application closes.
        public static bool Do(PhoneApplicationFrame frame, params string[] words)
        {
            if (words.Length == 1) words = words[0].Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            bool open = true;
            try
            {
                open = Execute(frame, words);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + (e.InnerException ?? e).Message);
            }
            Dispatcher.UI.RunUntilIdle(Settle);
            return open;
        }

        // The manifest's start page; MainPage.xaml if there is none.
        private static string StartPage()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml");
            if (!File.Exists(file)) return "MainPage.xaml";
            var task = XDocument.Load(file).Descendants().FirstOrDefault(e => e.Name.LocalName == "DefaultTask");
            return ((string)task?.Attribute("NavigationPage") ?? "MainPage.xaml").TrimStart('/');
        }

        // Runs one command; false when the application closes.
        private static bool Execute(PhoneApplicationFrame frame, string[] w)
        {
            var page = frame.Content as FrameworkElement;
            object Find()
            {
                // NAME, or OWNER.NAME for an element inside a named control
                object o = page;
                foreach (var part in (w.Length > 1 ? w[1] : "?").Split('.'))
                    o = (o as FrameworkElement)?.FindName(part);
                if (o == null) throw new ArgumentException("no element named " + (w.Length > 1 ? w[1] : "?"));
                return o is Control { IsEnabled: false } ? throw new ArgumentException(w[1] + " is disabled") : o;
            }
            switch (w[0])
            {
                case "show":
                    return true;
                case "back":
                    return frame.PressBack();
                case "tap":
                    Tap(Find(), w.Length > 2 ? w[2] : null);
                    return true;
                case "select":
                    var index = int.Parse(w.Length > 2 ? w[2] : "0");
                    switch (Find())
                    {
                        case ListBox lb: lb.Touch(index); break;
                        case Selector s: s.SelectedIndex = index; break;
                        default: throw new ArgumentException(w[1] + " is not a list");
                    }
                    return true;
                case "type":
                    var text = w.Length > 2 ? w[2] : "";
                    switch (Find())
                    {
                        case TextBox tb: tb.Text = text; break;
                        case RangeBase r: r.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture); break;
                        default: throw new ArgumentException(w[1] + " takes no text");
                    }
                    return true;
                case "set": // an isolated setting, saved (e.g. set LastServerIP 127.0.0.1)
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings[w[1]] = w.Length > 2 ? w[2] : "";
                    System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Save();
                    return true;
                case "away": // the Start key, then back to the app, which the phone ended meanwhile: nothing of it runs between
                    PhoneApplicationService.Current.RaiseDeactivated();
                    PhoneApplicationService.Current.RaiseActivated(false);
                    return true;
                case "answer": // what the next message box answers (OK when none is given)
                    lock (MessageBox.Answers) MessageBox.Answers.Enqueue(Enum.Parse<MessageBoxResult>(w.Length > 1 ? w[1] : "OK", true));
                    return true;
                default:
                    Console.WriteLine("commands: tap NAME [X,Y] | select NAME INDEX | type NAME TEXT | answer OK|Cancel | set KEY VALUE | away | back | show | quit");
                    return true;
            }
        }

        // What a finger raises: the control's own action, then Tap on the element and its parents.
        private static void Tap(object target, string at)
        {
            switch (target)
            {
                case ButtonBase b: b.RaiseClick(); break;
                case RadToggleSwitch t: t.Toggle(); break;
            }
            var p = new Point();
            if (at != null)
            {
                var xy = at.Split(',');
                p = new Point(double.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture));
            }
            for (var e = target as UIElement; e != null; e = (e as FrameworkElement)?.Parent as UIElement)
                if (e.RaiseTap(p)) break;
        }

        // The current page and its named elements' texts, as the host prints them after each command.
        public static string Show(PhoneApplicationFrame frame)
        {
            var screen = new StringWriter();
            screen.WriteLine("== " + frame.Content?.GetType().Name + " (" + frame.CurrentSource + ")");
            if (frame.Content is FrameworkElement page)
                Print(page, "", screen);
            screen.WriteLine("==");
            return screen.ToString();
        }

        // Named elements that are visible and show something, in the order of the tree (of a pivot, its selected item).
        private static void Print(object o, string prefix, TextWriter screen)
        {
            if (o is UIElement u && u.Visibility == Visibility.Collapsed) return;
            if (o is not FrameworkElement f) return;
            var text = Describe(f);
            if (!string.IsNullOrEmpty(f.Name) && (text != "" || f is Control && !(f is UserControl)))
                screen.WriteLine(prefix + f.Name + ": " + f.GetType().Name + (text == "" ? "" : " " + text) + (f is Control c && !c.IsEnabled ? " (disabled)" : ""));
            if (f is ButtonBase) return;
            if (f is Selector s)
            {
                if (s is Pivot || s is Panorama) Print(s.SelectedItem, prefix, screen);
                return;
            }
            if (f is UserControl && !(f is PhoneApplicationPage) && !string.IsNullOrEmpty(f.Name)) prefix += f.Name + ".";
            foreach (var child in f.LogicalChildren)
                Print(child, prefix, screen);
        }

        private static string Describe(FrameworkElement f) => f switch
        {
            TextBlock or TextBox or ButtonBase => Quote(Text(f)),
            RangeBase r => "= " + r.Value + " [" + r.Minimum + ".." + r.Maximum + "]",
            RadToggleSwitch t => (t.IsChecked ? "on" : "off") + " " + Quote(Text(t.Header)),
            Selector s => (s is ListBox ? "" : "selected " + s.SelectedIndex + " ") + "[" + string.Join(" | ", s.Items.Select((item, i) =>
                (Selected(s, item) ? "*" : "") + i + ": " + Text(item))) + "]",
            _ => ""
        } + (f is ToggleButton tb && tb.IsChecked == true ? " (checked)" : "");

        private static bool Selected(Selector s, object item) => s is ListBox lb && lb.SelectionMode != SelectionMode.Single ? lb.SelectedItems.Contains(item) : s.SelectedItem == item;

        private static string Quote(string s) => string.IsNullOrEmpty(s) ? "" : "\"" + s.Replace("\n", " ") + "\"";

        // The text an element shows: its own, or that of what it holds.
        private static string Text(object o) => o switch
        {
            null => "",
            string s => s,
            UIElement { Visibility: Visibility.Collapsed } => "",
            TextBlock t => t.Text,
            TextBox t => t.Text,
            PivotItem p => Text(p.Header),
            PanoramaItem p => Text(p.Header),
            System.ServiceModel.Syndication.SyndicationItem i => i.Title?.Text, // what the forum list's item template shows
            ContentControl c => Text(c.Content),
            UserControl c => Text(c.Content),
            FrameworkElement f => string.Join(" ", f.LogicalChildren.Select(Text).Where(t => t != "")),
            _ => o.ToString()
        };
    }
}
