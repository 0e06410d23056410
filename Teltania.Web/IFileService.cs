/*
 * Looks up a file resource by uri; FileHandlerBase sends nothing when it returns null.
 */
namespace Teltania.Web {
    public interface IFileService {
		IFileResource Get(string uri);
	}
}
