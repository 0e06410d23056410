/*
 * Passes a request to the handler registered for the lowercase extension of its path. It does
 * nothing when the path has no extension or no handler is registered for it.
 */
namespace Teltania.Web {
  using System;
  using System.IO;

  using Teltania.Collections;
  using Teltania.Net.Http;

  public class ExtensionRequestRouter : IHttpRequestHandler {
    private StringDictionary<IHttpRequestHandler> mHandlers = new StringDictionary<IHttpRequestHandler>();

    public void AddHandler(String fileExtension, IHttpRequestHandler handler) {
      // Keys are lowercased and stripped of all dots, so ".HTML" and "html" share one entry and a
      // later call replaces the earlier one. ".tar.gz" becomes "targz".
      fileExtension = fileExtension.ToLowerInvariant();
      if (fileExtension.Contains("."))
        fileExtension = fileExtension.Replace(".", "");

      mHandlers[fileExtension] = handler;
    }

    void IHttpRequestHandler.Process(IHttpRequestHandlingContext context) {
      var uri = context.Request.Path;
      var ext = Path.GetExtension(uri);
      if (!String.IsNullOrEmpty(ext)) {
        ext = ext.ToLowerInvariant().Replace(".", "");
        var handler = mHandlers[ext];
        if (handler != null)
          handler.Process(context);
      }
    }
  }
}
