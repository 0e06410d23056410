/*
 * A concrete file handler that uses FileHandlerBase's behaviour unchanged.
 */
using Teltania.Net.Http;

namespace Teltania.Web {
	public class GenericFileRequestHandler: FileHandlerBase, IHttpRequestHandler {
	}
}
