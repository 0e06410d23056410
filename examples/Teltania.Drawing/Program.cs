/*
 * Works in three steps: clear a 320×240 buffer to white, rasterize a 256-point polygon through a
 * gradient whose centre and radii match the ellipse, and stream the pixels out. Because the shape
 * and the gradient share geometry, the last colour stop falls on the outline.
 */
using System;
using System.IO;
using Teltania.Drawing;
using Teltania.Drawing.Rasterizers.Analytical;

namespace Teltania.Drawing.Example
{
    /// <summary>
    /// Fills an ellipse with a radial gradient and writes the picture as a PPM file.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0] : "gradient.ppm";
            var buffer = new PixelBuffer(320, 240);
            // Every byte set, so each colour channel the writer reads below is 255.
            for (int i = 0; i < buffer.Data.Length; i++)
                buffer.Data[i] = 0xffffffff;

            var gradient = new RadialGradient { CenterX = 160, CenterY = 120, RadiusX = 140, RadiusY = 100, Style = GradientStyle.Pad };
            // With the focus on the centre, the colour depends only on the scaled distance from
            // the centre.
            gradient.FocusX = gradient.CenterX;
            gradient.FocusY = gradient.CenterY;
            // Offsets run 0 to 1 from centre to rim: yellow in the middle, red halfway out, dark
            // blue at the edge.
            gradient.Ramp.Stops.Add(new ColorStop(Colors.Yellow, 0));
            gradient.Ramp.Stops.Add(new ColorStop(Colors.Red, 0.5));
            gradient.Ramp.Stops.Add(new ColorStop(Colors.DarkBlue, 1));

            // The ellipse as a polygon of 256 points.
            var outline = new double[512];
            for (int i = 0; i < 256; i++)
            {
                // Steps of 2π/256; for i = 64 the angle is π/2, giving the point (160, 220), the
                // bottom of the ellipse.
                double angle = i * 2 * Math.PI / 256;
                outline[2 * i] = 160 + 140 * Math.Cos(angle);
                outline[2 * i + 1] = 120 + 100 * Math.Sin(angle);
            }

            var rasterizer = new RadialGradientRasterizer { Buffer = buffer };
            rasterizer.Fill(new PaintMaterial(gradient, 1), outline, FillingRule.NonZero);

            using (var stream = new FileStream(file, FileMode.Create))
            {
                // For this buffer the header reads "P6\n320 240\n255\n", followed by three bytes
                // per pixel in Data order.
                byte[] header = System.Text.Encoding.ASCII.GetBytes(string.Format("P6\n{0} {1}\n255\n", buffer.Width, buffer.Height));
                stream.Write(header, 0, header.Length);
                foreach (uint pixel in buffer.Data)
                {
                    // Bits 16 to 23 are written as red, 8 to 15 as green and 0 to 7 as blue; the
                    // top byte is not written.
                    stream.WriteByte((byte)(pixel >> 16));
                    stream.WriteByte((byte)(pixel >> 8));
                    stream.WriteByte((byte)pixel);
                }
            }
            Console.WriteLine("Wrote " + file);
        }
    }
}
