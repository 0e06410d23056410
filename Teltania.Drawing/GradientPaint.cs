/*
 * Base for gradient paints: holds a ColorRamp and a GradientStyle and turns them into a packed
 * colour table for a given opacity.
 */
namespace Teltania.Drawing {
	public abstract class GradientPaint : Paint {
		public ColorRamp Ramp;

		/// <summary>
		/// Ramp is a public field and can be set to null. In that case this returns
		/// ColorRamp.EmptyColors instead of throwing, so callers must handle an empty table.
		/// </summary>
		internal uint[] GetLinearColors(uint opacity) {
			if (Ramp != null) {
				return Ramp.Build(Style, opacity);
			}
			else {
				return ColorRamp.EmptyColors;
			}
		}

		/// <summary>
		/// Reflect is the default, so a gradient built without setting Style mirrors its ramp.
		/// </summary>
		public GradientStyle Style = GradientStyle.Reflect;

		public GradientPaint() {
			// Gives every new gradient a non-null ramp, which lasts until a caller replaces it or
			// sets it to null.
			Ramp = new ColorRamp();
		}
	}
}
