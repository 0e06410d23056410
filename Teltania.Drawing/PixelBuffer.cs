namespace Teltania.Drawing
{
    /// <summary>
    /// ARGB pixels (not premultiplied); pixel (x, y) is Data[StartOffset + y * Stride + x].
    /// </summary>
    public class PixelBuffer
    {
        public PixelBuffer(int width, int height)
            : this(new uint[width * height], width, height, width, 0)
        {
        }

        public PixelBuffer(uint[] data, int width, int height, int stride, int startOffset)
        {
            Data = data;
            Width = width;
            Height = height;
            Stride = stride;
            StartOffset = startOffset;
        }

        public uint[] Data { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// Pixels per row, at least Width.
        /// </summary>
        public int Stride { get; private set; }
        public int StartOffset { get; private set; }
    }
}
