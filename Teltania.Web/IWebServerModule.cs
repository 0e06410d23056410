/*
 * An extension hook: WebServer calls Initialize on each registered module at the end of its own
 * setup.
 */
namespace Teltania.Web {
	public interface IWebServerModule {
		void Initialize(WebServer target);
	}
}
