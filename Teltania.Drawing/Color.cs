/*
 * Packs four 8-bit channels into one uint, alpha in the high byte down to blue in the low byte,
 * and unpacks each channel by shifting and truncating to a byte.
 */
namespace Teltania.Drawing
{
    /// <summary>
    /// A 32-bit colour packed as ARGB, the pixel format of PixelBuffer.
    /// </summary>
    public struct Color
    {
        private uint mArgb;

        public Color(byte alpha, byte red, byte green, byte blue)
        {
            // new Color(255, 16, 32, 64) gives 0xFF102040. Casting each byte to uint before
            // shifting keeps alpha's shift unsigned.
            mArgb = (uint)alpha << 24 | (uint)red << 16 | (uint)green << 8 | blue;
        }

        public byte Alpha { get { return (byte)(mArgb >> 24); } }
        public byte Red { get { return (byte)(mArgb >> 16); } }
        public byte Green { get { return (byte)(mArgb >> 8); } }
        public byte Blue { get { return (byte)mArgb; } }

        public uint Argb { get { return mArgb; } }

        public override string ToString()
        {
            return string.Format("A: {0} R: {1} G: {2} B: {3}", Alpha, Red, Green, Blue);
        }
    }
}
