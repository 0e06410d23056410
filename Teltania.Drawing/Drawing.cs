/*
 * Declares the shared drawing contracts and small value types. IBufferDrawer is a drawer bound to
 * a PixelBuffer, and IGammaCorrector supplies one byte lookup table per colour channel. Two enums
 * choose a filling rule and how a gradient extends past its ends. ColorStop pairs a Color with a
 * position that the setter and the constructor both clamp into the range 0 to 1.
 */
using System;

namespace Teltania.Drawing {
    #region Interfaces
    /// <summary>
    /// Anything that draws.
    /// </summary>
    public interface IDrawer {
    }
    /// <summary>
    /// The buffer is read-write, so an implementer must accept a new target buffer after
    /// construction, not only at creation.
    /// </summary>
    public interface IBufferDrawer : IDrawer {
        PixelBuffer Buffer { get; set; }
    }
    /// <summary>
    /// Each method returns the table for one channel; the interface fixes neither the table length
    /// nor whether a fresh array is returned on each call.
    /// </summary>
    public interface IGammaCorrector {
        byte[] GetLookupTableRed();
        byte[] GetLookupTableGreen();
        byte[] GetLookupTableBlue();
    }
    #endregion

    #region Enums
    /// <summary>
    /// Default is a member of its own, separate from NonZero and EvenOdd, so any code reading this
    /// value must decide what Default stands for.
    /// </summary>
    public enum FillingRule {
        Default,
        NonZero,
        EvenOdd,
    }
    /// <summary>
    /// GradientPaint passes this value to ColorRamp.Build when it builds its colour table, and
    /// there its default is Reflect.
    /// </summary>
    public enum GradientStyle {
        Pad,
        Repeat,
        Reflect
    }
    #endregion

    #region Classes
    #region Class ColorStop
    public class ColorStop {
        /// <summary>
        /// Internal, so other code in the assembly can read or write it directly; such writes skip
        /// the clamping that Stop and the constructor apply.
        /// </summary>
        internal double mStop;
        public double Stop {
            get {
                return mStop;
            }
            set {
                // The raw value is compared before clamping: with mStop at 1, setting 5 passes the
                // check, stores 5 and then clamps back to 1. A NaN input fails both range tests
                // and is stored as NaN.
                if (mStop != value) {
                    mStop = value;
                    if (mStop < 0)
                        mStop = 0;
                    else if (mStop > 1)
                        mStop = 1;
                }
            }
        }
        /// <summary>
        /// The double is formatted with the current culture, giving for example "Stop: 0.5 - Color:
        /// ..." or "Stop: 0,5 - Color: ...".
        /// </summary>
        public override string ToString() {
            return string.Format("Stop: {0} - Color: {1}", mStop, Color);
        }

        /// <summary>
        /// Starts as transparent, so a stop made with the parameterless constructor is a
        /// transparent stop at position 0.
        /// </summary>
        public Color Color = Colors.Transparent;

        /// <summary>
        /// Leaves mStop at its default of 0 and Color at Transparent.
        /// </summary>
        public ColorStop() { }
        public ColorStop(Color color, double stop) {
            Color = color;
            // Clamps the same way the setter does: -0.2 becomes 0, 1.5 becomes 1, and 0.3 is kept.
            // NaN falls through to the else branch and is stored unchanged.
            if (stop < 0)
                mStop = 0;
            else if (stop > 1)
                mStop = 1;
            else mStop = stop;
        }
    }
    #endregion
    #endregion
}
