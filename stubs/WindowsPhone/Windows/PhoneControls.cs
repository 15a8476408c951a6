// Part of the plain stand-in of the Windows Phone platform: pages, the navigation frame, phone controls, maps, tray, toggle switch and import-only namespaces.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    [Flags]
    public enum PageOrientation { Portrait = 1, PortraitUp = 5, LandscapeLeft = 18 }

    public enum SupportedPageOrientation { Portrait = 1 }

    public class PhoneApplicationPage : Page
    {
        public NavigationService NavigationService { get; internal set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public PageOrientation Orientation { get; set; } = PageOrientation.PortraitUp;
        public SupportedPageOrientation SupportedOrientations { get; set; } = SupportedPageOrientation.Portrait;

        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
        internal void NavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);

        internal bool RaiseBackKeyPress()
        {
            var e = new CancelEventArgs();
            BackKeyPress?.Invoke(this, e);
            return e.Cancel;
        }
    }

    public class PhoneApplicationFrame : Frame
    {
        private readonly List<JournalEntry> backStack = new List<JournalEntry>();

        public PhoneApplicationFrame()
        {
            NavigationService = new NavigationService(this);
            Width = 480; // the phone's screen
            Height = 800;
        }

        internal NavigationService NavigationService { get; }
        public IEnumerable<JournalEntry> BackStack => ((IEnumerable<JournalEntry>)backStack).Reverse().ToList();
        public bool CanGoBack => backStack.Count > 0;
        public Uri CurrentSource { get; private set; }

        private Uri pending;

        // As on the phone, a navigation happens after the caller returns (on the dispatcher); one asked for while
        // another is on its way is refused (false), so the first of two in a row is the one shown.
        public bool Navigate(Uri source)
        {
            if (pending != null) return false;
            pending = source;
            Dispatcher.BeginInvoke(() => { pending = null; Show(source, null, NavigationMode.New); });
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("Cannot go back.");
            var entry = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            Show(entry.Source, entry.Page as PhoneApplicationPage, NavigationMode.Back);
        }

        public JournalEntry RemoveBackEntry()
        {
            if (backStack.Count == 0) return null;
            var entry = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            return entry;
        }

        private void Show(Uri source, PhoneApplicationPage page, NavigationMode mode)
        {
            try
            {
                page ??= (PhoneApplicationPage)System.Windows.Xaml.XamlLoader.CreatePage(source);
            }
            catch (Exception ex)
            {
                var failed = new NavigationFailedEventArgs(source, ex is System.Reflection.TargetInvocationException t ? t.InnerException : ex);
                RaiseNavigationFailed(failed);
                if (!failed.Handled) throw failed.Exception;
                return;
            }
            var old = Content as PhoneApplicationPage;
            var e = new NavigationEventArgs(page, source, mode);
            if (old != null)
            {
                if (mode == NavigationMode.New) backStack.Add(new JournalEntry(CurrentSource, old));
                old.NavigatedFrom(e);
            }
            page.NavigationService = NavigationService;
            CurrentSource = source;
            Content = page;
            RaiseNavigated(e);
            page.NavigatedTo(e);
            System.Windows.Xaml.XamlLoader.SetLoaded(page, true);
        }

        // Host hook: the hardware Back key. Returns false when the application would close.
        internal bool PressBack()
        {
            if (Content is PhoneApplicationPage p && p.RaiseBackKeyPress()) return true;
            if (!CanGoBack) return false;
            GoBack();
            return true;
        }
    }

    public class NavigatingEventArgs : CancelEventArgs
    {
        public NavigatingEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    // Records and prints what it is asked; it shows and loads nothing.
    public sealed class WebBrowser : Control
    {
        public bool IsScriptEnabled { get; set; }
        public Uri Source { get; private set; }

        public event EventHandler<NavigatingEventArgs> Navigating;
        public event LoadCompletedEventHandler LoadCompleted;

        // Like the real control, each navigation (its own or a link tapped in the page) first raises Navigating, which may cancel it.
        public void Navigate(Uri uri)
        {
            var e = new NavigatingEventArgs(uri);
            Navigating?.Invoke(this, e);
            if (e.Cancel) return;
            Source = uri;
            Console.WriteLine("[WebBrowser] navigate " + uri);
        }

        public object InvokeScript(string scriptName, params string[] args)
        {
            Console.WriteLine("[WebBrowser] script " + scriptName + "(" + string.Join(", ", args) + ")");
            return null;
        }
    }

    // Pivot and Panorama select their first item once they have one.
    public class Panorama : Selector
    {
        public object Title { get; set; }
        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (SelectedItem == null && Items.Count > 0) SetSelectedSilently(Items[0]);
        }
    }

    public class PanoramaItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Pivot : Selector
    {
        public object Title { get; set; }
        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            if (SelectedItem == null && Items.Count > 0) SetSelectedSilently(Items[0]);
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class Frame : ContentControl
    {
        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;
        internal void RaiseNavigated(NavigationEventArgs e) => Navigated?.Invoke(this, e);
        internal void RaiseNavigationFailed(NavigationFailedEventArgs e) => NavigationFailed?.Invoke(this, e);
    }
}

namespace Microsoft.Phone.Controls.Maps
{
    // A map that shows nothing: it keeps its view values and raises no view events by itself. Its one fixed answer:
    // every pixel is the same land colour (that of land on its road view); a map renderer is not rebuilt.
    public sealed class Map : Control
    {
        public Map() { Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0xE5, 0xE3, 0xDF)); }
        public double ZoomLevel { get; set; } = 1;
        public Visibility CopyrightVisibility { get; set; }
        public Visibility LogoVisibility { get; set; }
        public event EventHandler<MapEventArgs> ViewChangeEnd;
        public event EventHandler<MapEventArgs> ViewChangeOnFrame;
    }

    public class MapEventArgs : EventArgs { }
}

namespace Microsoft.Phone.Shell
{
    public static class SystemTray
    {
        public static bool IsVisible { get; set; } = true;
        public static void SetIsVisible(DependencyObject element, bool isVisible) => IsVisible = isVisible;
    }
}

namespace Telerik.Windows.Controls
{
    public class RadToggleSwitch : Control
    {
        private bool isChecked;
        public object Header { get; set; }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                (value ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
        }

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        // Host hook: a finger flips the switch.
        internal void Toggle()
        {
            if (IsEnabled) IsChecked = !IsChecked;
        }
    }
}

// Namespaces the code only imports.
namespace System.Windows.Ink { public sealed class Stroke { } }
namespace System.Windows.Documents { public abstract class TextElement { } }
namespace System.Windows.Resources { public sealed class StreamResourceInfo { } }
namespace System.Windows.Controls.Maps { public sealed class Pushpin { } }
namespace System.Device.Location { public class GeoCoordinate { } }
namespace Microsoft.Xna.Framework.Audio { public sealed class SoundEffect { } }
