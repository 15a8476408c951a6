// Part of the plain stand-in of the Windows Phone platform: System.Windows core types (headless, no layout).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

[assembly: InternalsVisibleTo("PhoneHost")]
[assembly: InternalsVisibleTo("General.Tests")]

namespace System.Windows
{
    public class DependencyProperty
    {
        private static readonly Dictionary<string, DependencyProperty> named = new Dictionary<string, DependencyProperty>();
        internal readonly string Name;
        private DependencyProperty bindingSlot;
        internal DependencyProperty BindingSlot => bindingSlot ??= new DependencyProperty(Name + ".Binding");
        private DependencyProperty(string name) { Name = name; }
        internal static DependencyProperty Attached(string name) => new DependencyProperty(name);

        // The property of that name on any element (what a binding sets).
        internal static DependencyProperty Named(string name)
        {
            lock (named)
                return named.TryGetValue(name, out var dp) ? dp : named[name] = new DependencyProperty(name);
        }
    }

    public abstract class DependencyObject
    {
        private Dictionary<DependencyProperty, object> values;

        public Dispatcher Dispatcher => Dispatcher.UI;

        /// <summary>
        /// A property that was never set gives null here, not the default value from the property's
        /// metadata that the phone returns.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            object v = null;
            values?.TryGetValue(dp, out v);
            return v;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            (values ??= new Dictionary<DependencyProperty, object>())[dp] = value;
        }

        // Raised by the few properties that bindings follow (Value, Text, IsChecked).
        internal event Action<string> Changed;
        internal void NotifyChanged(string property) => Changed?.Invoke(property);
    }

    public abstract class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public bool IsHitTestVisible { get; set; } = true;
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public Size RenderSize => this is FrameworkElement f ? new Size(f.ActualWidth, f.ActualHeight) : new Size();

        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<ManipulationStartedEventArgs> ManipulationStarted;
        public event EventHandler<ManipulationDeltaEventArgs> ManipulationDelta;
        public event EventHandler<ManipulationCompletedEventArgs> ManipulationCompleted;
        public event KeyEventHandler KeyDown;

        /// <summary>
        /// Empty body: no measure or arrange pass runs in this stub, so sizes never change, whereas
        /// the phone's UpdateLayout lays out the element tree before it returns.
        /// </summary>
        public void UpdateLayout() { }

        /// <summary>
        /// The visual argument is ignored and the transform is always the identity, unlike the
        /// phone, which returns the offset between the two elements' positions on screen.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual) => new GeneralTransform();

        // Host hook: a finger on the element; true when a handler marked it handled.
        internal bool RaiseTap(Point p)
        {
            var e = new GestureEventArgs(p) { OriginalSource = this };
            Tap?.Invoke(this, e);
            return e.Handled;
        }
    }

    public class FrameworkElement : UIElement
    {
        private ResourceDictionary resources;

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        /// <summary>
        /// Taken from Width, or 0 when Width is unset (NaN), rather than from a layout pass as on
        /// the phone; ActualHeight works the same way from Height, and RenderSize is built from
        /// both.
        /// </summary>
        public double ActualWidth => double.IsNaN(Width) ? 0 : Width;
        public double ActualHeight => double.IsNaN(Height) ? 0 : Height;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public DependencyObject Parent { get; internal set; }
        internal bool IsLoaded;
        internal Dictionary<string, object> NameScope;
        private object dataContext;
        public object DataContext
        {
            get => dataContext;
            set { dataContext = value; Binding.Refresh(this); }
        }
        // Bindings of XAML that take their source from the inherited DataContext.
        internal List<(DependencyProperty, Binding)> ContextBindings;
        public Style Style { get; set; }
        public ResourceDictionary Resources => resources ??= new ResourceDictionary();

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding) => binding.Attach(this, dp);

        public object FindName(string name) => Xaml.XamlLoader.FindName(this, name);

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
        internal void RaiseUnloaded() => Unloaded?.Invoke(this, new RoutedEventArgs());

        // Elements this one holds directly (children, content, items); used to walk the tree.
        internal virtual IEnumerable<object> LogicalChildren => Array.Empty<object>();
    }

    /// <summary>
    /// Empty in this stub: a style holds no setters, so assigning one changes nothing on the
    /// element.
    /// </summary>
    public class Style { }

    public class DataTemplate : DependencyObject { }

    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }
    }

    public class Application
    {
        private static readonly List<IApplicationService> started = new List<IApplicationService>();

        public Application()
        {
            Current = this;
            Resources = Theme.Create();
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public ResourceDictionary Resources { get; }
        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new ArrayList();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) => Xaml.XamlLoader.Load(component, resourceLocator);

        // Host hook: what the phone does once the application object exists.
        internal void StartServices()
        {
            foreach (var o in ApplicationLifetimeObjects)
                if (o is IApplicationService s && !started.Contains(s))
                {
                    started.Add(s);
                    s.StartService(new ApplicationServiceContext());
                }
        }

        // Returns true when the application marked the exception handled.
        internal bool RaiseUnhandledException(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception e) { ExceptionObject = e; }
        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    public interface IApplicationService
    {
        void StartService(ApplicationServiceContext context);
        void StopService();
    }

    public class ApplicationServiceContext { }

    public sealed class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    public sealed class MessageBox
    {
        // What the next Show calls answer, in order; empty = OK. Set by the host or a test.
        public static readonly Queue<MessageBoxResult> Answers = new Queue<MessageBoxResult>();

        public static MessageBoxResult Show(string messageBoxText) => Show(messageBoxText, "", MessageBoxButton.OK);

        /// <summary>
        /// No dialog is shown: the text goes to the console, and the answer is the next queued
        /// result, or OK when the queue is empty. On the phone, the call blocks until the user
        /// picks a button.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[MessageBox] " + caption + (caption == "" ? "" : ": ") + messageBoxText);
            lock (Answers)
                return Answers.Count > 0 ? Answers.Dequeue() : MessageBoxResult.OK;
        }
    }

    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { OK = 1, Cancel = 2 }
    public enum Visibility { Visible = 0, Collapsed = 1 }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { Wrap = 1, NoWrap = 2 }
    public enum GridUnitType { Auto, Pixel, Star }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() => X + "," + Y;
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }
        public TimeSpan TimeSpan { get; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs { }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class SizeChangedEventArgs : RoutedEventArgs { }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    // The dark theme's resources that the code reads from Application.Resources (the XAML's {StaticResource} values are skipped).
    internal static class Theme
    {
        internal static ResourceDictionary Create() =>
            new ResourceDictionary { ["PhoneForegroundBrush"] = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)) };
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}
