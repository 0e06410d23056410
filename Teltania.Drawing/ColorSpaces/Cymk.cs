using System;

namespace Teltania.Drawing.ColorSpaces
{
    /// <summary>
    /// Cyan, magenta, yellow and black, each from 0 to 1.
    /// </summary>
    public class Cymk
    {
        public Cymk(double cyan, double magenta, double yellow, double black)
        {
            Cyan = cyan;
            Magenta = magenta;
            Yellow = yellow;
            Black = black;
        }

        public double Cyan { get; private set; }
        public double Magenta { get; private set; }
        public double Yellow { get; private set; }
        public double Black { get; private set; }

        /// <summary>
        /// Black takes the darkness the three channels share; pure black has no colour left.
        /// </summary>
        public static Cymk ToCymk(Color value)
        {
            double black = 1.0 - Math.Max(value.Red, Math.Max(value.Green, value.Blue)) / 255.0;
            if (black == 1.0)
            {
                return new Cymk(0, 0, 0, 1);
            }
            return new Cymk((1.0 - value.Red / 255.0 - black) / (1.0 - black),
                (1.0 - value.Green / 255.0 - black) / (1.0 - black),
                (1.0 - value.Blue / 255.0 - black) / (1.0 - black), black);
        }
    }
}
