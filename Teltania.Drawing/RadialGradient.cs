/*
 * Radial gradient with separate X and Y radii, a centre and a focus point.
 */
namespace Teltania.Drawing {
	public class RadialGradient : GradientPaint {
		public double RadiusX, RadiusY, CenterX, CenterY, FocusX, FocusY;

		/// <summary>
		/// Write-only: it sets both radii to the same value, which makes the shape a circle. To
		/// read the radius back, use RadiusX or RadiusY.
		/// </summary>
		public double Radius {
			set {
				RadiusX = value;
				RadiusY = value;
			}
		}
	}
}
