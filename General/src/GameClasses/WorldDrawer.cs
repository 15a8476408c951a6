using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using General.Utils;

namespace General.GameClasses
{
    /// <summary>
    /// Paints a World onto a page's Canvas: one pixel a cell in its owner's colour on a bitmap shown by
    /// a Rectangle (a Shape, so it stays visible while the map is panned), and the flags on top.
    /// Runs on the UI thread, possibly while the generator thread still changes the map.
    /// </summary>
    public static class WorldDrawer
    {
        const double DefaultSide = 480;
        static readonly int NeutralLand = ToPixel(Colors.Green);
        static readonly int Unknown = ToPixel(Color.FromArgb(255, 90, 90, 90));

        /// <summary>
        /// captures: light up the cells taken this year; borders: white country borders;
        /// flags: each living country's flag in the middle of its land.
        /// </summary>
        public static void DrawMap(Canvas canvas, World world, bool captures, bool borders, bool flags)
        {
            Draw(canvas, world, null, captures, borders, flags);
        }

        /// <summary>
        /// The map as the country sees it: itself and its neighbours; the rest stays grey.
        /// </summary>
        public static void DrawNeibs(Canvas canvas, World world, Country country, bool borders, bool flags)
        {
            var visible = new bool[world.Countries.Length];
            visible[country.ID] = true;
            foreach (int id in country.Neighbors.Concat(country.SeaNeighbors))
                if (id > 0 && id < visible.Length)
                    visible[id] = true;
            Draw(canvas, world, visible, true, borders, flags);
        }

        static void Draw(Canvas canvas, World world, bool[] visible, bool captures, bool borders, bool flags)
        {
            int size = world.size;
            if (double.IsNaN(canvas.Width) || canvas.Width <= 0) canvas.Width = DefaultSide;
            if (double.IsNaN(canvas.Height) || canvas.Height <= 0) canvas.Height = DefaultSide;
            double cell = canvas.Width / size;

            var bitmap = new WriteableBitmap(size, size);
            int[] pixels = bitmap.Pixels;
            var sumX = new long[world.Countries.Length];
            var sumY = new long[world.Countries.Length];
            var count = new int[world.Countries.Length];

            for (int i = 0; i < size; i++)
                for (int j = 0; j < size; j++)
                {
                    PointState p = world.matrix[i, j];
                    if (p == null)
                        continue;
                    int owner = p.CurOwner < genUtils.EtalonCountryIntColors.Length ? p.CurOwner : 0;
                    int color;
                    if (visible != null && owner != 0 && (owner >= visible.Length || !visible[owner]))
                        color = p.isSeaPoint ? 0 : Unknown;
                    else if (owner == 0)
                        color = p.isSeaPoint ? 0 : NeutralLand;
                    else
                    {
                        color = genUtils.EtalonCountryIntColors[owner];
                        if (p.isSeaPoint) color = Half(color);
                        if (captures && p.lastOwner != 0) color = Lighter(color);
                        if (borders && IsBorder(world, i, j, p.CurOwner)) color = genUtils.BorderIntColor;
                        if (!p.isSeaPoint && owner < count.Length)
                        {
                            sumX[owner] += i;
                            sumY[owner] += j;
                            count[owner]++;
                        }
                    }
                    // i is x (the column), j is y (the row)
                    pixels[j * size + i] = color;
                }
            bitmap.Invalidate();

            canvas.Children.Clear();
            canvas.Children.Add(new Rectangle
            {
                Width = canvas.Width,
                Height = canvas.Height,
                Fill = new ImageBrush { ImageSource = bitmap }
            });

            if (!flags)
                return;
            for (int id = 1; id < count.Length; id++)
            {
                if (count[id] == 0)
                    continue;
                var flag = genUtils.GetCountryTitle(id);
                if (flag == null)
                    continue;
                flag.Width = 24;
                flag.Height = 16;
                flag.Margin = new Thickness(cell * sumX[id] / count[id] - 12, cell * sumY[id] / count[id] - 8, 0, 0);
                canvas.Children.Add(flag);
            }
        }

        static bool IsBorder(World world, int i, int j, byte owner)
        {
            int size = world.size;
            return (i > 0 && Owner(world, i - 1, j) != owner) || (i < size - 1 && Owner(world, i + 1, j) != owner)
                || (j > 0 && Owner(world, i, j - 1) != owner) || (j < size - 1 && Owner(world, i, j + 1) != owner);
        }

        static int Owner(World world, int i, int j)
        {
            var p = world.matrix[i, j];
            return p == null ? -1 : p.CurOwner;
        }

        // pixels are premultiplied ARGB, the layout of genUtils.EtalonCountryIntColors
        static int ToPixel(Color c)
        {
            return (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;
        }

        static int Half(int color)
        {
            return (int)((uint)color >> 1 & 0x7F7F7F7F);
        }

        static int Lighter(int color)
        {
            uint c = (uint)color;
            uint a = c >> 24;
            uint r = Math.Min(a, ((c >> 16) & 0xFF) + 70), g = Math.Min(a, ((c >> 8) & 0xFF) + 70), b = Math.Min(a, (c & 0xFF) + 70);
            return (int)(a << 24 | r << 16 | g << 8 | b);
        }
    }
}
