/*
 * Empty abstract root of all paint kinds, with nothing shared beyond the type itself.
 */
namespace Teltania.Drawing {
	public abstract class Paint {
		protected Paint() {
	    	
		}
	}
}
