/*
 * Checks the colour value types: implicit conversions between Color, Hsl and Cymk, the luminance
 * changes made by Lighten and Darken, the Fills.Red constant, and how ColorStop keeps Stop between
 * 0 and 1 through both the constructor and the setter.
 */
using Teltania.Drawing;
using Teltania.Drawing.ColorSpaces;
using Xunit;

namespace Teltania.Tests.Drawing
{
    public class ColorTests
    {
        [Fact]
        public void HslConvertsToColourAndBack()
        {
            // A default Hsl must convert to opaque pure red.
            Color red = new Hsl();
            Assert.Equal(0xffff0000u, red.Argb);

            Hsl hsl = Colors.CornflowerBlue;
            // The round trip through Hsl may round, so each channel may differ from the original
            // by one.
            Color back = hsl;
            Assert.InRange(back.Red - Colors.CornflowerBlue.Red, -1, 1);
            Assert.InRange(back.Green - Colors.CornflowerBlue.Green, -1, 1);
            Assert.InRange(back.Blue - Colors.CornflowerBlue.Blue, -1, 1);
            // The hue of red is reported as 360, not 0.
            Assert.Equal(360, ((Hsl)Colors.Red).Hue);
            Cymk cymk = new Hsl(0, 1, 0.5);
            Assert.Equal(new[] { 0.0, 1, 1, 0 }, new[] { cymk.Cyan, cymk.Magenta, cymk.Yellow, cymk.Black });
        }

        [Fact]
        public void LightenAndDarkenScaleLuminance()
        {
            var hsl = new Hsl(0, 1, 0.5);
            hsl.Lighten(0.2);
            // Starting from 0.5, Lighten(0.2) must give 0.6, compared to 10 decimal places;
            // Lighten(1) then reaches white, and Darken(0.5) brings it back to 0.5.
            Assert.Equal(0.6, hsl.Luminance, 10);
            hsl.Lighten(1);
            Assert.Equal(0xffffffffu, ((Color)hsl).Argb);
            hsl.Darken(0.5);
            Assert.Equal(0.5, hsl.Luminance, 10);
        }

        [Fact]
        public void FillsRedIsSolidRed()
        {
            Assert.Equal(0xffff0000u, Fills.Red.Color.Argb);
        }

        [Fact]
        public void ColorStopClampsToZeroAndOne()
        {
            Assert.Equal(1, new ColorStop(Colors.Red, 1.5).Stop);
            Assert.Equal(0, new ColorStop(Colors.Red, -0.2).Stop);
            var stop = new ColorStop { Stop = 2 };
            Assert.Equal(1, stop.Stop);
            stop.Stop = -1;
            Assert.Equal(0, stop.Stop);
        }
    }
}
