// Part of the plain stand-in of the Windows Phone platform: brushes, colours, transforms, bitmaps, shapes, storyboards (nothing is drawn or animated).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Animation;

namespace System.Windows.Media
{
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public bool Equals(Color other) => A == other.A && R == other.R && G == other.G && B == other.B;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public sealed class Colors
    {
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
        public static Color Green => Color.FromArgb(255, 0, 128, 0);
        public static Color Blue => Color.FromArgb(255, 0, 0, 255);
        public static Color Yellow => Color.FromArgb(255, 255, 255, 0);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
    }

    public abstract class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public sealed class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public abstract class ImageSource : DependencyObject { }

    public class GeneralTransform : DependencyObject
    {
        // Headless: no element is moved, so every transform is the identity.
        public Rect TransformBounds(Rect rect) => rect;
    }

    public abstract class Transform : GeneralTransform { }

    public sealed class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
    }

    public sealed class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
    }

    public static class VisualTreeHelper
    {
        /// <summary>
        /// Gives the element's logical Parent, and null for anything that is not a
        /// FrameworkElement, whereas the phone walks the visual tree.
        /// </summary>
        public static DependencyObject GetParent(DependencyObject reference) =>
            (reference as FrameworkElement)?.Parent;

        // Headless: nothing has a place on the screen, so no element is hit.
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Rect intersectingRect, UIElement subtree) =>
            Enumerable.Empty<UIElement>();
    }
}

namespace System.Windows.Media.Imaging
{
    public sealed class BitmapImage : ImageSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }

    // The pixels (premultiplied ARGB ints, as on the phone) are real; rendering an element draws nothing into them.
    public sealed class WriteableBitmap : ImageSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight) { Pixels = new int[pixelWidth * pixelHeight]; }

        // Nothing is drawn here: an element renders as its plain background colour, if it has one.
        public WriteableBitmap(UIElement element, Transform transform)
            : this((int)element.RenderSize.Width, (int)element.RenderSize.Height)
        {
            if (element is System.Windows.Controls.Control { Background: SolidColorBrush b })
                Array.Fill(Pixels, b.Color.GetHashCode());
        }

        public int[] Pixels { get; }

        /// <summary>
        /// Empty body: there is no screen to refresh, so changes to Pixels take effect at once with
        /// nothing to redraw.
        /// </summary>
        public void Invalidate() { }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
    }

    public sealed class TimelineCollection : Collection<Timeline> { }

    public sealed class Storyboard : Timeline
    {
        internal static readonly DependencyProperty TargetNameProperty = DependencyProperty.Attached("TargetName");

        public TimelineCollection Children { get; } = new TimelineCollection();

        public static void SetTargetName(Timeline element, string name) => element.SetValue(TargetNameProperty, name);

        // Nothing animates.
        public void Begin() { }
        public void Stop() { }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    public sealed class Rectangle : Shape { }
}
