// Part of the plain stand-in of the Windows Phone platform: input event args, navigation types and a one-way Binding.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        private readonly Point position;
        public GestureEventArgs() { }
        internal GestureEventArgs(Point position) { this.position = position; }
        public bool Handled { get; set; }
        // Headless: the tap point is kept as given, relative to any element.
        public Point GetPosition(UIElement relativeTo) => position;
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public Point ManipulationOrigin { get; internal set; }
        public bool Handled { get; set; }
    }

    public sealed class ManipulationDelta
    {
        public Point Translation { get; internal set; }
        public Point Scale { get; internal set; }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; internal set; }
        public bool Handled { get; set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public enum Key { None = 0, Back = 1, Enter = 3, Space = 9, Unknown = 255 }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; }
        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}

namespace System.Windows.Navigation
{
    using System.Linq;

    public enum NavigationMode { New, Back, Forward, Refresh, Reset }

    public sealed class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) : this(content, uri, NavigationMode.New) { }
        internal NavigationEventArgs(object content, Uri uri, NavigationMode mode)
        {
            Content = content;
            Uri = uri;
            NavigationMode = mode;
        }
        public object Content { get; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
    }

    public sealed class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception e) { Uri = uri; Exception = e; }
        public Uri Uri { get; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);

    public sealed class JournalEntry
    {
        internal JournalEntry(Uri source, object page) { Source = source; Page = page; }
        public Uri Source { get; }
        internal readonly object Page;
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public IEnumerable<JournalEntry> BackStack => frame.BackStack;
        public bool CanGoBack => frame.CanGoBack;
        public Uri CurrentSource => frame.CurrentSource;
        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
        public JournalEntry RemoveBackEntry() => frame.RemoveBackEntry();
    }
}

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class BindingExpressionBase { }

    // One-way only: the value is copied when the binding is set and again when the source raises PropertyChanged
    // (or, for a control, changes its Value/Text/IsChecked). A binding without Source or ElementName takes the
    // target's inherited DataContext and follows it when it is set.
    public class Binding
    {
        public Binding() { }
        public Binding(string path) { Path = path; }
        public string Path { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public BindingMode Mode { get; set; }
        public IValueConverter Converter { get; set; }
        public string StringFormat { get; set; }

        internal BindingExpressionBase Attach(FrameworkElement target, DependencyProperty dp, object source = null)
        {
            source ??= Source;
            var prop = target.GetType().GetProperty(dp.Name);
            if (source == null || prop == null) return new BindingExpressionBase();
            var parts = (Path ?? "").Split('.', StringSplitOptions.RemoveEmptyEntries);
            void Update()
            {
                object v = source;
                try
                {
                    foreach (var part in parts)
                        v = v == null ? null : (object)v.GetType().GetProperty(part)?.GetValue(v) ?? v.GetType().GetField(part)?.GetValue(v);
                }
                catch (TargetInvocationException)
                {
                    return; // as on the phone, a source that fails leaves the target as it was
                }
                // The converter always gets a null parameter and the current culture, since this
                // Binding has no ConverterParameter or ConverterCulture; ConvertBack is never
                // called.
                if (Converter != null) v = Converter.Convert(v, prop.PropertyType, null, CultureInfo.CurrentCulture);
                if (StringFormat != null) v = string.Format(StringFormat, v);
                if (prop.PropertyType == typeof(string)) v = v?.ToString();
                if (v == null || prop.PropertyType.IsInstanceOfType(v)) prop.SetValue(target, v);
            }
            Update();
            target.SetValue(dp.BindingSlot, this);
            void Changed(string name)
            {
                if (target.GetValue(dp.BindingSlot) == this && (string.IsNullOrEmpty(name) || parts.Length == 0 || name == parts[0])) Update();
            }
            // OneTime stops after the first copy. TwoWay is wired up the same way as OneWay, so
            // edits on the target never reach the source, unlike a TwoWay binding on the phone.
            if (Mode == BindingMode.OneTime) return new BindingExpressionBase();
            if (source is INotifyPropertyChanged n) n.PropertyChanged += (s, e) => Changed(e.PropertyName);
            if (source is DependencyObject d) d.Changed += Changed;
            return new BindingExpressionBase();
        }

        // Re-attaches the DataContext bindings under the element whose DataContext was set.
        internal static void Refresh(FrameworkElement root)
        {
            foreach (var f in Xaml.XamlLoader.Descendants(root).OfType<FrameworkElement>().Where(f => f.ContextBindings != null))
            {
                object context = null;
                for (var e = f; e != null && context == null; e = e.Parent as FrameworkElement) context = e.DataContext;
                foreach (var (dp, b) in f.ContextBindings) b.Attach(f, dp, context);
            }
        }
    }
}
