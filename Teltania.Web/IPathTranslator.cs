/*
 * Maps a decoded request path to a local file path before the file lookup.
 */
namespace Teltania.Web {
	public interface IPathTranslator {
		string Translate(string uri);
	}
}
