/*
 * Tests RadialGradientRasterizer by filling 100 by 100 buffers with a red-to-blue radial gradient
 * and reading channels back. Gradient builds the paint, Ellipse or inline arrays supply the
 * outline, and Draw prefills the background before calling Fill. Variants runs the theories under
 * both fill rules, with and without identity gamma tables, and the same pixel assertions must hold
 * in every case.
 */
using System;
using System.Collections.Generic;
using Teltania.Drawing;
using Teltania.Drawing.Rasterizers.Analytical;
using Xunit;

namespace Teltania.Tests.Drawing
{
    public class RadialGradientRasterizerTests
    {
        /// <summary>
        /// Builds one 256-entry table from the map and returns it for all three channels, so i
        /// =&gt; i changes nothing and i =&gt; 255 - i inverts every channel.
        /// </summary>
        private class Gamma : IGammaCorrector
        {
            private readonly byte[] mTable = new byte[256];
            public Gamma(Func<int, int> map) { for (int i = 0; i < 256; i++) mTable[i] = (byte)map(i); }
            public byte[] GetLookupTableRed() { return mTable; }
            public byte[] GetLookupTableGreen() { return mTable; }
            public byte[] GetLookupTableBlue() { return mTable; }
        }

        // Every fill routine set: NonZero and EvenOdd, each without and with (identity) gamma tables.
        public static IEnumerable<object[]> Variants()
        {
            foreach (var rule in new[] { FillingRule.NonZero, FillingRule.EvenOdd })
                foreach (var gamma in new[] { false, true })
                    yield return new object[] { rule, gamma };
        }

        // Red at 0 to blue at 1: the red channel of a pixel is 255 minus its ramp index.
        private static RadialGradient Gradient(double cx, double cy, double rx, double ry, double fx, double fy)
        {
            var gradient = new RadialGradient { CenterX = cx, CenterY = cy, RadiusX = rx, RadiusY = ry, FocusX = fx, FocusY = fy };
            gradient.Ramp.Stops.Add(new ColorStop(Colors.Red, 0));
            gradient.Ramp.Stops.Add(new ColorStop(Colors.Blue, 1));
            return gradient;
        }

        /// <summary>
        /// Returns 200 interleaved x, y points, stepping the angle by π/100 so the polygon makes
        /// one full turn.
        /// </summary>
        private static double[] Ellipse(double cx, double cy, double rx, double ry)
        {
            var points = new double[400];
            for (int i = 0; i < 200; i++)
            {
                points[2 * i] = cx + rx * Math.Cos(i * Math.PI / 100);
                points[2 * i + 1] = cy + ry * Math.Sin(i * Math.PI / 100);
            }
            return points;
        }

        private static PixelBuffer Draw(Paint paint, double[] outline, FillingRule rule, IGammaCorrector gamma,
            double opacity = 1, uint background = 0xffffffff)
        {
            // The background is written first so a pixel the fill leaves alone keeps that exact
            // value.
            var buffer = new PixelBuffer(100, 100);
            for (int i = 0; i < buffer.Data.Length; i++)
                buffer.Data[i] = background;
            new RadialGradientRasterizer { Buffer = buffer }.Fill(new PaintMaterial(paint, opacity), outline, rule, gamma);
            return buffer;
        }

        /// <summary>
        /// Pixels are ARGB words, red in bits 16 to 23 and green in bits 8 to 15, addressed row by
        /// row through Stride.
        /// </summary>
        private static int Red(PixelBuffer b, int x, int y) { return (int)(b.Data[y * b.Stride + x] >> 16 & 255); }
        private static int Green(PixelBuffer b, int x, int y) { return (int)(b.Data[y * b.Stride + x] >> 8 & 255); }

        [Theory]
        [MemberData(nameof(Variants))]
        public void CentredGradientRunsFromFirstColourToLastWithAntiAliasedEdge(FillingRule rule, bool gamma)
        {
            var buffer = Draw(Gradient(50, 50, 40, 40, 50, 50), Ellipse(50, 50, 40, 40), rule, gamma ? new Gamma(i => i) : null);

            Assert.Equal(0xffff0000u, buffer.Data[50 * 100 + 50]);
            // (50, 89) is 39 of the 40 radius from the centre, so it is almost blue.
            Assert.InRange(Red(buffer, 50, 89), 0, 10);
            // (77, 77) is about 38.2 from the centre and fully covered, so green stays 0; (78,
            // 78), about 39.6 away, straddles the rim and is partly blended with white; (80, 80),
            // about 42.4 away, is untouched.
            Assert.Equal(0, Green(buffer, 77, 77));
            Assert.InRange(Green(buffer, 78, 78), 40, 215);
            Assert.Equal(0xffffffffu, buffer.Data[80 * 100 + 80]);
        }

        [Theory]
        [MemberData(nameof(Variants))]
        public void FocalAndEllipticalGradientsIndexByDistanceToTheRim(FillingRule rule, bool gamma)
        {
            var g = gamma ? new Gamma(i => i) : null;
            var focal = Draw(Gradient(50, 50, 40, 40, 30, 50), Ellipse(50, 50, 40, 40), rule, g);
            Assert.Equal(255, Red(focal, 30, 50));
            Assert.InRange(Red(focal, 50, 50), 255 - 87, 255 - 83); // 20 of the 60 from focus to rim

            // A focus on the rim is nudged inwards: the centre lies half way from it to the far rim.
            var rim = Draw(Gradient(50, 50, 40, 40, 10, 50), Ellipse(50, 50, 40, 40), rule, g);
            Assert.InRange(Red(rim, 50, 50), 255 - 131, 255 - 125);

            var ellipse = Draw(Gradient(50, 50, 40, 20, 50, 50), Ellipse(50, 50, 40, 20), rule, g);
            // (70, 50) is 20 of the 40 horizontal radius and (50, 60) is 10 of the 20 vertical
            // one, so both are half way and give red near 127.
            Assert.InRange(Red(ellipse, 70, 50), 126, 128);
            Assert.InRange(Red(ellipse, 50, 60), 126, 128);

            var ellipseFocal = Draw(Gradient(50, 50, 40, 20, 40, 50), Ellipse(50, 50, 40, 20), rule, g);
            // The focus itself is index 0, and (89, 50) lies just inside the right rim.
            Assert.Equal(255, Red(ellipseFocal, 40, 50));
            Assert.InRange(Red(ellipseFocal, 89, 50), 0, 10);
            var ellipseRim = Draw(Gradient(50, 50, 40, 20, 10, 50), Ellipse(50, 50, 40, 20), rule, g);
            Assert.InRange(Red(ellipseRim, 50, 50), 255 - 131, 255 - 125);
        }

        [Theory]
        [InlineData(GradientStyle.Pad, 255)]
        [InlineData(GradientStyle.Repeat, 64)]
        [InlineData(GradientStyle.Reflect, 191)]
        public void StyleDecidesTheColourBeyondTheRadius(GradientStyle style, int index)
        {
            // The square reaches past every edge of the buffer, so the sampled pixels are fully
            // covered and no edge blending applies.
            var square = new double[] { -10, -10, 110, -10, 110, 110, -10, 110 };
            foreach (var variant in Variants())
                foreach (var focal in new[] { false, true })
                    foreach (var opacity in new[] { 1.0, 0.5 })
                    {
                        // Pixel (70, 50) lies 50 from the centre (20, 50): index 320 of the table.
                        var gradient = Gradient(20, 50, 40, 40, focal ? 19 : 20, 50);
                        // With a 40 radius spanning 256 entries, Pad clamps 320 to 255, Repeat
                        // wraps it to 320 − 256 = 64 and Reflect mirrors it to 511 − 320 = 191;
                        // the focal case, one unit off the centre, must stay within the same ±4.
                        gradient.Style = style;
                        var buffer = Draw(gradient, square, (FillingRule)variant[0], (bool)variant[1] ? new Gamma(i => i) : null,
                            opacity, 0xff000000);
                        // Blending over opaque black adds nothing to red, so half opacity halves
                        // the expected red.
                        int expected = (int)((255 - index) * opacity);
                        Assert.InRange(Red(buffer, 70, 50), expected - 4, expected + 4);
                        Assert.Equal(0xff000000u, buffer.Data[70 * 100 + 70] & 0xff000000u);
                    }
        }

        [Fact]
        public void NonZeroFillsTheDoublyWoundCentreOfAStarAndEvenOddLeavesIt()
        {
            // Vertex i sits at 144·i degrees on a radius-45 circle, so joining them in order skips
            // every other vertex and draws a pentagram whose inner pentagon is wound twice.
            var star = new double[10];
            for (int i = 0; i < 5; i++)
            {
                star[2 * i] = 50 + 45 * Math.Sin(i * 4 * Math.PI / 5);
                star[2 * i + 1] = 50 - 45 * Math.Cos(i * 4 * Math.PI / 5);
            }
            foreach (var gamma in new[] { null, new Gamma(i => i) })
            {
                var nonZero = Draw(Gradient(50, 50, 45, 45, 50, 50), star, FillingRule.NonZero, gamma);
                var evenOdd = Draw(Gradient(50, 50, 45, 45, 50, 50), star, FillingRule.EvenOdd, gamma);
                Assert.Equal(0xffff0000u, nonZero.Data[50 * 100 + 50]);
                Assert.Equal(0xffffffffu, evenOdd.Data[50 * 100 + 50]);
                // (50, 12) lies below the tip at (50, 5) in a region wound once, so both rules
                // must fill it alike and fully.
                Assert.Equal(nonZero.Data[12 * 100 + 50], evenOdd.Data[12 * 100 + 50]); // in the top point
                Assert.Equal(0, Green(evenOdd, 50, 12));
            }
        }

        [Theory]
        [InlineData(FillingRule.NonZero)]
        [InlineData(FillingRule.EvenOdd)]
        public void GammaTablesCorrectBlendedPixelsOnly(FillingRule rule)
        {
            var plain = Draw(Gradient(50, 50, 40, 40, 50, 50), Ellipse(50, 50, 40, 40), rule, null);
            var inverted = Draw(Gradient(50, 50, 40, 40, 50, 50), Ellipse(50, 50, 40, 40), rule, new Gamma(i => 255 - i));

            // At the blended edge pixel the inverted table must give 255 minus the plain green,
            // within one, while the fully covered pixel (60, 50) must not change at all.
            Assert.InRange(Green(inverted, 78, 78), 254 - Green(plain, 78, 78), 256 - Green(plain, 78, 78));
            Assert.Equal(plain.Data[50 * 100 + 60], inverted.Data[50 * 100 + 60]);
        }

        [Theory]
        [MemberData(nameof(Variants))]
        public void PaintOtherThanRadialGradientIsReportedAndDrawsNothing(FillingRule rule, bool gamma)
        {
            var buffer = new PixelBuffer(100, 100);
            var rasterizer = new RadialGradientRasterizer { Buffer = buffer };

            // A solid-colour paint must raise NotMatchPaintTypeException, and the buffer must keep
            // its initial zero pixels.
            Assert.Throws<NotMatchPaintTypeException>(() =>
                rasterizer.Fill(new PaintMaterial(Fills.Red, 1), Ellipse(50, 50, 40, 40), rule, gamma ? new Gamma(i => i) : null));
            Assert.All(buffer.Data, pixel => Assert.Equal(0u, pixel));
        }
    }
}
