namespace Teltania.Drawing
{
    /// <summary>
    /// A paint with the opacity it is drawn at, 0 to 1, kept scaled to 0 to 255.
    /// </summary>
    public class PaintMaterial
    {
        public PaintMaterial(Paint paint, double opacity)
        {
            Paint = paint;
            ScaledOpacity = (uint)(opacity * 255);
        }

        public Paint Paint { get; private set; }
        public uint ScaledOpacity { get; private set; }
    }
}
