namespace Teltania.Drawing
{
    /// <summary>
    /// A solid paint of one colour.
    /// </summary>
    public class Fill : Paint
    {
        public Fill(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
    }
}
