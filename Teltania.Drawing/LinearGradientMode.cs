/*
 * Four directions for a linear gradient: horizontal, vertical and two diagonals.
 */
namespace Teltania.Drawing {
	public enum LinearGradientMode {
		Horizontal,
		Vertical,
		BackwardDiagonal,
		ForwardDiagonal
	};
}
