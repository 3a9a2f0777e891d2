// Stand-in for AutoCAD's Autodesk.AutoCAD.Colors (not Autodesk's code): index and true colours.
using System;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByBlock = 193, ByLayer = 192, ByColor = 194, ByAci = 195, ByPen = 196, Foreground = 197, None = 200 }

    public sealed partial class Color
    {
        Color(ColorMethod method, short index, byte r, byte g, byte b) { ColorMethod = method; ColorIndex = index; Red = r; Green = g; Blue = b; }
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock;
        public bool IsByAci => ColorMethod == ColorMethod.ByAci;
        public bool IsByColor => ColorMethod == ColorMethod.ByColor;
        public string ColorNameForDisplay => IsByLayer ? "BYLAYER" : IsByBlock ? "BYBLOCK" : IsByColor ? Red + "," + Green + "," + Blue : ColorIndex.ToString();
        public System.Drawing.Color ColorValue => IsByColor ? System.Drawing.Color.FromArgb(Red, Green, Blue) : EntityColor.AciToRgb(ColorIndex);
        public EntityColor EntityColor => new EntityColor(ColorMethod, ColorIndex);

        public static Color FromColorIndex(ColorMethod method, short index)
        {
            if (index == 256) method = ColorMethod.ByLayer;
            else if (index == 0) method = ColorMethod.ByBlock;
            var rgb = EntityColor.AciToRgb(index);
            return new Color(method, index, rgb.R, rgb.G, rgb.B);
        }
        public static Color FromRgb(byte red, byte green, byte blue) => new Color(ColorMethod.ByColor, EntityColor.LookUpAci(red, green, blue), red, green, blue);
        public static Color FromColor(System.Drawing.Color c) => FromRgb(c.R, c.G, c.B);
        public override bool Equals(object obj) => obj is Color c && c.ColorMethod == ColorMethod && c.ColorIndex == ColorIndex && c.Red == Red && c.Green == Green && c.Blue == Blue;
        public override int GetHashCode() => ColorIndex ^ ((int)ColorMethod << 16);
        public override string ToString() => ColorNameForDisplay;
    }

    public sealed partial class Color
    {
        public static bool operator ==(Color a, Color b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        public static bool operator !=(Color a, Color b) => !(a == b);
    }

    public partial struct EntityColor
    {
        internal EntityColor(ColorMethod method, short index) { ColorMethod = method; ColorIndex = index; }
        public ColorMethod ColorMethod { get; }
        public short ColorIndex { get; }

        static readonly int[] Basic = { 0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };

        /// <summary>RGB of an AutoCAD colour index: 1-9 the basic colours, 10-249 the hue wheel, 250-255 greys.</summary>
        public static System.Drawing.Color AciToRgb(short index)
        {
            if (index <= 0 || index >= 256) return System.Drawing.Color.White;
            if (index < 10) return System.Drawing.Color.FromArgb(Basic[index]);
            if (index >= 250) { int g = 51 + (index - 250) * 40; if (g > 255) g = 255; return System.Drawing.Color.FromArgb(g, g, g); }
            // This stub computes the hue wheel from HSV, whereas AutoCAD uses a fixed palette, so
            // entries can differ slightly. For example, index 11 gives 255,128,128 here, because
            // Math.Round takes 127.5 to the even 128, where AutoCAD's palette has 255,127,127.
            int hueStep = (index - 10) / 10;
            int shade = (index - 10) % 10;
            double hue = hueStep * 15.0;
            double value = new[] { 1.0, 1.0, 0.8, 0.8, 0.6, 0.6, 0.5, 0.5, 0.3, 0.3 }[shade];
            double sat = shade % 2 == 0 ? 1.0 : 0.5;
            return FromHsv(hue, sat, value);
        }

        static System.Drawing.Color FromHsv(double h, double s, double v)
        {
            double c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
            double r = 0, g = 0, b = 0;
            if (h < 60) { r = c; g = x; } else if (h < 120) { r = x; g = c; } else if (h < 180) { g = c; b = x; }
            else if (h < 240) { g = x; b = c; } else if (h < 300) { r = x; b = c; } else { r = c; b = x; }
            return System.Drawing.Color.FromArgb((int)Math.Round((r + m) * 255), (int)Math.Round((g + m) * 255), (int)Math.Round((b + m) * 255));
        }

        /// <summary>The colour index nearest to an RGB value.</summary>
        public static short LookUpAci(byte red, byte green, byte blue)
        {
            short best = 7; double bestD = double.MaxValue;
            for (short i = 1; i < 256; i++)
            {
                var c = AciToRgb(i);
                double d = Math.Pow(c.R - red, 2) + Math.Pow(c.G - green, 2) + Math.Pow(c.B - blue, 2);
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }
    }
}
