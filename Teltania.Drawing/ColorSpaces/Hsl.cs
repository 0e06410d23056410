/*
 * Holds a colour as hue in degrees, saturation and luminance as fractions, plus an alpha byte that
 * defaults to 255, and converts it to and from the RGB Color type. ToColor and ToHsl do the
 * arithmetic. The implicit operators route through them, so an Hsl can be assigned where a Color
 * is expected and back. The Cymk conversion first builds a Color and hands that to Cymk. The
 * constructors write the fields directly, while the property setters wrap hue and clamp the two
 * fractions.
 */
using System;

namespace Teltania.Drawing.ColorSpaces
{
    public class Hsl
    {
        private double mHue;
        private byte mAlpha = 255;

        private double mSaturation = 1.0;
        private double mLuminance = 0.5;

        public Hsl()
        {
            this.mSaturation = 1.0;
            this.mLuminance = 0.5;
        }

        /// <summary>
        /// Values are stored as given, with no wrapping or clamping, unlike assignment through the
        /// properties.
        /// </summary>
        public Hsl(double hue, double saturation, double luminance)
        {
            this.mHue = hue;
            this.mSaturation = saturation;
            this.mLuminance = luminance;
        }

        public void Lighten(double percent)
        {
            // Scales luminance by 1 + percent, so 0.5 lightened by 0.2 becomes 0.6; the result is
            // then capped at 1.0.
            this.mLuminance = this.mLuminance *= 1.0 + percent;

            if (this.mLuminance > 1.0)
            {
                this.mLuminance = 1.0;
            }
        }

        public void Darken(double percent)
        {
            // Scales luminance by 1 - percent, so 0.5 darkened by 0.2 becomes 0.4.
            this.mLuminance = this.mLuminance *= 1.0 - percent;
        }

        public static Color ToColor(Hsl value)
        {
            byte red = 0;
            byte green = 0;
            byte blue = 0;

            double t1;
            double t2;
            double var_S, var_L, var_H;
            double var_H_Three;

            var_H_Three = 120.0;

            var_S = value.Saturation;
            var_L = value.Luminance;
            var_H = value.Hue;

            // Zero saturation yields a grey whose three channels are luminance times 255,
            // truncated.
            if (var_S == 0.0)
            {
                red = (byte)(var_L * 255);
                green = red;
                blue = red;
            }
            else
            {
                if (var_L <= 0.5)
                {
                    // t2 is the upper channel level and t1 the lower one that ToRGB interpolates
                    // between. For H 0, S 1, L 0.5: t2 = 1 and t1 = 0, so red (hue + 120) gets
                    // 255, green (0) gets 0, and blue (-120 wraps to 240) falls to t1, giving 0.
                    t2 = (var_L) + ((var_L) * (var_S));
                }
                else
                {
                    t2 = (var_L + var_S) - (var_L * var_S);
                }

                t1 = 2 * value.Luminance - t2;

                //calc R, G and B
                red =ToRGB(t1, t2, var_H + var_H_Three);
                green = ToRGB(t1, t2, var_H);
                blue = ToRGB(t1, t2, var_H - var_H_Three);
            }

            return new Color(value.Alpha, red, green, blue);
        }

        /// <summary>
        /// Maps a hue offset to one channel level. Before the wrap the offset may be as much as 120
        /// outside 0 to 360. Below 60 it ramps from rm1 to rm2, from 60 to 180 it holds rm2, from
        /// 180 to 240 it ramps back down, and otherwise it stays rm1.
        /// </summary>
        private static byte ToRGB(double rm1, double rm2, double rh)
        {
            //adjust rh
            if (rh > 360)
            {
                rh -= 360;
            }
            else if (rh < 0)
            {
                rh += 360;
            }

            //do the transformation
            if (rh < 60)
            {
                rm1 = rm1 + (rm2 - rm1) * rh / 60;
            }
            else if (rh < 180)
            {
                rm1 = rm2;
            }
            else if (rh < 240)
            {
                rm1 = rm1 + (rm2 - rm1) * (240 - rh) / 60;
            }

            //transform the value to a byte between 0 and 255
            return (byte)(rm1 * byte.MaxValue);
        }

        public static Hsl ToHsl(Color value)
        {
            //values from 0 to 1
            double var_H = 0.0;
            double var_L = 0.0;
            double var_S = 0.0;

            //values from 0 to 255
            byte r = value.Red;
            byte g = value.Green;
            byte b = value.Blue;

            byte minimumRGBValue = Math.Min(r, Math.Min(g, b));
            byte maximumRGBValue = Math.Max(r, Math.Max(g, b));
            double deltaRGBValue = maximumRGBValue - minimumRGBValue;

            double sumRGBValue = maximumRGBValue + minimumRGBValue;
            // Luminance is the mean of the largest and smallest channel scaled to 0 to 1, since
            // 510 is 2 times 255.
            var_L = sumRGBValue / 510d;

            if (maximumRGBValue == minimumRGBValue)
            {
                var_H = 0d;
                var_S = 0d;
            }
            else
            {
                // Each delta is how far a channel sits below the maximum, as a fraction of the
                // channel spread.
                double deltaRed = (maximumRGBValue - r) / deltaRGBValue;
                double deltaGreen = (maximumRGBValue - g) / deltaRGBValue;
                double deltaBlue = (maximumRGBValue - b) / deltaRGBValue;

                var_S = var_L <= 0.5 ? deltaRGBValue / sumRGBValue : deltaRGBValue / (510.0 - sumRGBValue);

                // The checks are not exclusive, so when two channels tie for the maximum the later
                // test wins: blue over green over red.
                if (r == maximumRGBValue)
                {
                    // Pure red (255, 0, 0) gives 60 times 6, which is 360; the test below keeps
                    // it, since it is not greater than 360.
                    var_H = 60.0 * (6.0 + deltaBlue - deltaGreen);
                }
                if (g == maximumRGBValue)
                {
                    var_H = 60.0 * (2.0 + deltaRed - deltaBlue);
                }
                if (b == maximumRGBValue)
                {
                    var_H = 60.0 * (4.0 + deltaGreen - deltaRed);
                }

                if (var_H > 360.0)
                {
                    var_H -= 360.0;
                }
            }

            var color = new Hsl(var_H, var_S, var_L);
            // Alpha is copied separately because the constructor has no alpha parameter.
            color.Alpha = value.Alpha;

            return color;
        }
        public static implicit operator Color(Hsl value)
        {
            return ToColor(value);
        }

        public static implicit operator Hsl(Color value)
        {
            return ToHsl(value);
        }

        public static implicit operator ColorSpaces.Cymk(Hsl value)
        {
            Color color = ToColor(value);

            return ColorSpaces.Cymk.ToCymk(color);
        }

        public override string ToString()
        {
            return string.Format("H: {0} S: {1} L: {2} Alpha: {3}", this.mHue, this.mSaturation, this.mLuminance, this.mAlpha);
        }

        public byte Alpha
        {
            get { return mAlpha; }
            set { mAlpha = value; }
        }

        public double Hue
        {
            get
            {
                return this.mHue;
            }
            set
            {
                // Only one 360-degree step is applied, so -30 becomes 330 and 400 becomes 40.
                if (value < 0.0)
                {
                    this.mHue = 360.0 + value;
                }
                else if (value > 360.0)
                {
                    this.mHue = value - 360.0;
                }
                else
                {
                    this.mHue = value;
                }
            }
        }

        public double Saturation
        {
            get { return this.mSaturation; }
            set
            { 
                this.mSaturation = value;

                // Clamps to the range 0 to 1.
                this.mSaturation = this.mSaturation > 1.0 ? 1.0 : this.mSaturation < 0.0 ? 0.0 : this.mSaturation;
            }
        }

        /// <summary>
        /// Gets and sets the Luminance
        /// </summary>
        /// <remarks>
        /// This value should be between 0.0 and 1.0
        /// </remarks>
        public double Luminance
        {
            get { return this.mLuminance; }
            set
            { 
                this.mLuminance = value;
                this.mLuminance = this.mLuminance > 1.0 ? 1.0 : this.mLuminance < 0.0 ? 0.0 : this.mLuminance;
            }
        }
    }
}
