/*
 * A read-only lookup keyed by string, with a membership test and an indexer.
 */
namespace Teltania.Web {
	public interface IMimeTypes {
		bool ContainsKey(string key);
		string this[string key] { get; }
	}
}
