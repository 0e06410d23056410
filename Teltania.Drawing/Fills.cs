/*
 * Exposes each named colour from Colors as a solid Fill, calling the Fill constructor on every
 * property read instead of caching an instance.
 */
namespace Teltania.Drawing
{
    /// <summary>
    /// Holds only static members, but the class is not static, so it still has an implicit public
    /// constructor and can be instantiated.
    /// </summary>
    public class Fills
    {
        /// <summary>
        /// Each getter builds a new Fill on every access. Any cost of the Fill constructor
        /// therefore recurs on each read, and changes made to one returned fill do not carry over
        /// to the next read of the same property.
        /// </summary>
        public static Fill AliceBlue { get { return new Fill(Colors.AliceBlue); } }
        public static Fill AntiqueWhite { get { return new Fill(Colors.AntiqueWhite); } }
        public static Fill Aqua { get { return new Fill(Colors.Aqua); } }
        public static Fill Aquamarine { get { return new Fill(Colors.Aquamarine); } }
        public static Fill Azure { get { return new Fill(Colors.Azure); } }
        public static Fill Beige { get { return new Fill(Colors.Beige); } }
        public static Fill Bisque { get { return new Fill(Colors.Bisque); } }
        public static Fill Black { get { return new Fill(Colors.Black); } }
        public static Fill BlanchedAlmond { get { return new Fill(Colors.BlanchedAlmond); } }
        public static Fill Blue { get { return new Fill(Colors.Blue); } }
        public static Fill BlueViolet { get { return new Fill(Colors.BlueViolet); } }
        public static Fill Brown { get { return new Fill(Colors.Brown); } }
        public static Fill BurlyWood { get { return new Fill(Colors.BurlyWood); } }
        public static Fill CadetBlue { get { return new Fill(Colors.CadetBlue); } }
        public static Fill Chartreuse { get { return new Fill(Colors.Chartreuse); } }
        public static Fill Chocolate { get { return new Fill(Colors.Chocolate); } }
        public static Fill Coral { get { return new Fill(Colors.Coral); } }
        public static Fill CornflowerBlue { get { return new Fill(Colors.CornflowerBlue); } }
        public static Fill Cornsilk { get { return new Fill(Colors.Cornsilk); } }
        public static Fill Crimson { get { return new Fill(Colors.Crimson); } }
        public static Fill Cyan { get { return new Fill(Colors.Cyan); } }
        public static Fill DarkBlue { get { return new Fill(Colors.DarkBlue); } }
        public static Fill DarkCyan { get { return new Fill(Colors.DarkCyan); } }
        public static Fill DarkGoldenrod { get { return new Fill(Colors.DarkGoldenrod); } }
        public static Fill DarkGray { get { return new Fill(Colors.DarkGray); } }
        public static Fill DarkGreen { get { return new Fill(Colors.DarkGreen); } }
        public static Fill DarkKhaki { get { return new Fill(Colors.DarkKhaki); } }
        public static Fill DarkMagenta { get { return new Fill(Colors.DarkMagenta); } }
        public static Fill DarkOliveGreen { get { return new Fill(Colors.DarkOliveGreen); } }
        public static Fill DarkOrange { get { return new Fill(Colors.DarkOrange); } }
        public static Fill DarkOrchid { get { return new Fill(Colors.DarkOrchid); } }
        public static Fill DarkRed { get { return new Fill(Colors.DarkRed); } }
        public static Fill DarkSalmon { get { return new Fill(Colors.DarkSalmon); } }
        public static Fill DarkSeaGreen { get { return new Fill(Colors.DarkSeaGreen); } }
        public static Fill DarkSlateBlue { get { return new Fill(Colors.DarkSlateBlue); } }
        public static Fill DarkSlateGray { get { return new Fill(Colors.DarkSlateGray); } }
        public static Fill DarkTurquoise { get { return new Fill(Colors.DarkTurquoise); } }
        public static Fill DarkViolet { get { return new Fill(Colors.DarkViolet); } }
        public static Fill DeepPink { get { return new Fill(Colors.DeepPink); } }
        public static Fill DeepSkyBlue { get { return new Fill(Colors.DeepSkyBlue); } }
        public static Fill DimGray { get { return new Fill(Colors.DimGray); } }
        public static Fill DodgerBlue { get { return new Fill(Colors.DodgerBlue); } }
        public static Fill Firebrick { get { return new Fill(Colors.Firebrick); } }
        public static Fill FloralWhite { get { return new Fill(Colors.FloralWhite); } }
        public static Fill ForestGreen { get { return new Fill(Colors.ForestGreen); } }
        public static Fill Fuchsia { get { return new Fill(Colors.Fuchsia); } }
        public static Fill Gainsboro { get { return new Fill(Colors.Gainsboro); } }
        public static Fill GhostWhite { get { return new Fill(Colors.GhostWhite); } }
        public static Fill Gold { get { return new Fill(Colors.Gold); } }
        public static Fill Goldenrod { get { return new Fill(Colors.Goldenrod); } }
        public static Fill Gray { get { return new Fill(Colors.Gray); } }
        public static Fill Green { get { return new Fill(Colors.Green); } }
        public static Fill GreenYellow { get { return new Fill(Colors.GreenYellow); } }
        public static Fill Honeydew { get { return new Fill(Colors.Honeydew); } }
        public static Fill HotPink { get { return new Fill(Colors.HotPink); } }
        public static Fill IndianRed { get { return new Fill(Colors.IndianRed); } }
        public static Fill Indigo { get { return new Fill(Colors.Indigo); } }
        public static Fill Ivory { get { return new Fill(Colors.Ivory); } }
        public static Fill Khaki { get { return new Fill(Colors.Khaki); } }
        public static Fill Lavender { get { return new Fill(Colors.Lavender); } }
        public static Fill LavenderBlush { get { return new Fill(Colors.LavenderBlush); } }
        public static Fill LawnGreen { get { return new Fill(Colors.LawnGreen); } }
        public static Fill LemonChiffon { get { return new Fill(Colors.LemonChiffon); } }
        public static Fill LightBlue { get { return new Fill(Colors.LightBlue); } }
        public static Fill LightCoral { get { return new Fill(Colors.LightCoral); } }
        public static Fill LightCyan { get { return new Fill(Colors.LightCyan); } }
        public static Fill LightGoldenrodYellow { get { return new Fill(Colors.LightGoldenrodYellow); } }
        public static Fill LightGray { get { return new Fill(Colors.LightGray); } }
        public static Fill LightGreen { get { return new Fill(Colors.LightGreen); } }
        public static Fill LightPink { get { return new Fill(Colors.LightPink); } }
        public static Fill LightSalmon { get { return new Fill(Colors.LightSalmon); } }
        public static Fill LightSeaGreen { get { return new Fill(Colors.LightSeaGreen); } }
        public static Fill LightSkyBlue { get { return new Fill(Colors.LightSkyBlue); } }
        public static Fill LightSlateGray { get { return new Fill(Colors.LightSlateGray); } }
        public static Fill LightSteelBlue { get { return new Fill(Colors.LightSteelBlue); } }
        public static Fill LightYellow { get { return new Fill(Colors.LightYellow); } }
        public static Fill Lime { get { return new Fill(Colors.Lime); } }
        public static Fill LimeGreen { get { return new Fill(Colors.LimeGreen); } }
        public static Fill Linen { get { return new Fill(Colors.Linen); } }
        public static Fill Magenta { get { return new Fill(Colors.Magenta); } }
        public static Fill Maroon { get { return new Fill(Colors.Maroon); } }
        public static Fill MediumAquamarine { get { return new Fill(Colors.MediumAquamarine); } }
        public static Fill MediumBlue { get { return new Fill(Colors.MediumBlue); } }
        public static Fill MediumOrchid { get { return new Fill(Colors.MediumOrchid); } }
        public static Fill MediumPurple { get { return new Fill(Colors.MediumPurple); } }
        public static Fill MediumSeaGreen { get { return new Fill(Colors.MediumSeaGreen); } }
        public static Fill MediumSlateBlue { get { return new Fill(Colors.MediumSlateBlue); } }
        public static Fill MediumSpringGreen { get { return new Fill(Colors.MediumSpringGreen); } }
        public static Fill MediumTurquoise { get { return new Fill(Colors.MediumTurquoise); } }
        public static Fill MediumVioletRed { get { return new Fill(Colors.MediumVioletRed); } }
        public static Fill MidnightBlue { get { return new Fill(Colors.MidnightBlue); } }
        public static Fill MintCream { get { return new Fill(Colors.MintCream); } }
        public static Fill MistyRose { get { return new Fill(Colors.MistyRose); } }
        public static Fill Moccasin { get { return new Fill(Colors.Moccasin); } }
        public static Fill NavajoWhite { get { return new Fill(Colors.NavajoWhite); } }
        public static Fill Navy { get { return new Fill(Colors.Navy); } }
        public static Fill OldLace { get { return new Fill(Colors.OldLace); } }
        public static Fill Olive { get { return new Fill(Colors.Olive); } }
        public static Fill OliveDrab { get { return new Fill(Colors.OliveDrab); } }
        public static Fill Orange { get { return new Fill(Colors.Orange); } }
        public static Fill OrangeRed { get { return new Fill(Colors.OrangeRed); } }
        public static Fill Orchid { get { return new Fill(Colors.Orchid); } }
        public static Fill PaleGoldenrod { get { return new Fill(Colors.PaleGoldenrod); } }
        public static Fill PaleGreen { get { return new Fill(Colors.PaleGreen); } }
        public static Fill PaleTurquoise { get { return new Fill(Colors.PaleTurquoise); } }
        public static Fill PaleVioletRed { get { return new Fill(Colors.PaleVioletRed); } }
        public static Fill PapayaWhip { get { return new Fill(Colors.PapayaWhip); } }
        public static Fill PeachPuff { get { return new Fill(Colors.PeachPuff); } }
        public static Fill Peru { get { return new Fill(Colors.Peru); } }
        public static Fill Pink { get { return new Fill(Colors.Pink); } }
        public static Fill Plum { get { return new Fill(Colors.Plum); } }
        public static Fill PowderBlue { get { return new Fill(Colors.PowderBlue); } }
        public static Fill Purple { get { return new Fill(Colors.Purple); } }
        public static Fill Red { get { return new Fill(Colors.Red); } }
        public static Fill RosyBrown { get { return new Fill(Colors.RosyBrown); } }
        public static Fill RoyalBlue { get { return new Fill(Colors.RoyalBlue); } }
        public static Fill SaddleBrown { get { return new Fill(Colors.SaddleBrown); } }
        public static Fill Salmon { get { return new Fill(Colors.Salmon); } }
        public static Fill SandyBrown { get { return new Fill(Colors.SandyBrown); } }
        public static Fill SeaGreen { get { return new Fill(Colors.SeaGreen); } }
        public static Fill SeaShell { get { return new Fill(Colors.SeaShell); } }
        public static Fill Sienna { get { return new Fill(Colors.Sienna); } }
        public static Fill Silver { get { return new Fill(Colors.Silver); } }
        public static Fill SkyBlue { get { return new Fill(Colors.SkyBlue); } }
        public static Fill SlateBlue { get { return new Fill(Colors.SlateBlue); } }
        public static Fill SlateGray { get { return new Fill(Colors.SlateGray); } }
        public static Fill Snow { get { return new Fill(Colors.Snow); } }
        public static Fill SpringGreen { get { return new Fill(Colors.SpringGreen); } }
        public static Fill SteelBlue { get { return new Fill(Colors.SteelBlue); } }
        public static Fill Tan { get { return new Fill(Colors.Tan); } }
        public static Fill Teal { get { return new Fill(Colors.Teal); } }
        public static Fill Thistle { get { return new Fill(Colors.Thistle); } }
        public static Fill Tomato { get { return new Fill(Colors.Tomato); } }
        /// <summary>
        /// Wraps the same Colors.Transparent value that ColorStop uses as its default colour.
        /// </summary>
        public static Fill Transparent { get { return new Fill(Colors.Transparent); } }
        public static Fill Turquoise { get { return new Fill(Colors.Turquoise); } }
        public static Fill Violet { get { return new Fill(Colors.Violet); } }
        public static Fill Wheat { get { return new Fill(Colors.Wheat); } }
        public static Fill White { get { return new Fill(Colors.White); } }
        public static Fill WhiteSmoke { get { return new Fill(Colors.WhiteSmoke); } }
        public static Fill Yellow { get { return new Fill(Colors.Yellow); } }
        public static Fill YellowGreen { get { return new Fill(Colors.YellowGreen); } }
    }
}
