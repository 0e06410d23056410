using System.Collections.Generic;

namespace Teltania.Drawing
{
    /// <summary>
    /// The colour stops of a gradient, built into the 512-entry ARGB table the rasterizers index:
    /// entries 0 to 255 run from stop 0 to stop 1, entries 256 to 511 go on past the end by style.
    /// </summary>
    public class ColorRamp
    {
        private const int Size = 512;
        private static readonly uint[] mEmptyColors = new uint[Size];
        private readonly List<ColorStop> mStops = new List<ColorStop>();
        private bool mNoBlendingColor;

        /// <summary>
        /// Fully transparent, for a gradient without a ramp.
        /// </summary>
        public static uint[] EmptyColors { get { return mEmptyColors; } }

        public List<ColorStop> Stops { get { return mStops; } }

        /// <summary>
        /// True when every entry of the table last built is opaque, so fully covered pixels can
        /// take the table colour without blending.
        /// </summary>
        public bool NoBlendingColor { get { return mNoBlendingColor; } }

        /// <summary>
        /// Pad repeats the last colour past the end, Repeat starts the ramp again and Reflect runs
        /// it backwards. opacity (0 to 255) scales every alpha.
        /// </summary>
        public uint[] Build(GradientStyle style, uint opacity)
        {
            var stops = new List<ColorStop>(mStops);
            stops.Sort((a, b) => a.Stop.CompareTo(b.Stop));
            uint[] colors = new uint[Size];
            bool opaque = true;
            int next = 0;
            for (int i = 0; i < 256; i++)
            {
                double t = i / 255.0;
                while (next < stops.Count && stops[next].Stop < t)
                    next++;
                Color color;
                if (stops.Count == 0)
                    color = Colors.Transparent;
                else if (next == 0)
                    color = stops[0].Color;
                else if (next == stops.Count)
                    color = stops[next - 1].Color;
                else
                {
                    ColorStop from = stops[next - 1], to = stops[next];
                    double f = (t - from.Stop) / (to.Stop - from.Stop);
                    color = new Color(Mix(from.Color.Alpha, to.Color.Alpha, f), Mix(from.Color.Red, to.Color.Red, f),
                        Mix(from.Color.Green, to.Color.Green, f), Mix(from.Color.Blue, to.Color.Blue, f));
                }
                uint alpha = color.Alpha * opacity / 255;
                colors[i] = alpha << 24 | color.Argb & 0xffffff;
                opaque &= alpha == 255;
            }
            for (int i = 256; i < Size; i++)
            {
                if (style == GradientStyle.Repeat)
                    colors[i] = colors[i - 256];
                else if (style == GradientStyle.Reflect)
                    colors[i] = colors[Size - 1 - i];
                else
                    colors[i] = colors[255];
            }
            mNoBlendingColor = opaque;
            return colors;
        }

        private static byte Mix(byte from, byte to, double f)
        {
            return (byte)(from + (to - from) * f + 0.5);
        }
    }
}
