/*
 * Redirects a request for the site root to the first candidate name that exists in the content
 * store. Candidates are tried in list order: each is prefixed with "/", translated through
 * PathTranslator and looked up with FileService, so both services must be set before Process runs.
 * The name found is kept in mDefaultFilename, and Process reads it after IsDefaultFileExist has
 * refreshed it.
 */
namespace Teltania.Web {
  using System;

  using Teltania.Collections;
  using Teltania.IO;
  using Teltania.Net.Http;

  public class DefaultFileHandler : IHttpRequestHandler {
    private String mDefaultFilename = "";
    private Boolean mFindRequired = true;

    private List<String> mAcceptableNames = new List<String>();

    protected IPathTranslator mPathTranslator;
    protected IFileService mFileService;

    protected Boolean IsDefaultFileExist {
      get {
        if (mFindRequired)
          mDefaultFilename = FindDefaultFile();

        return !String.IsNullOrEmpty(mDefaultFilename);
      }
    }

    public List<String> AcceptableNames {
      get { return mAcceptableNames; }
      set { mAcceptableNames = value; }
    }

    public IPathTranslator PathTranslator {
      get { return mPathTranslator; }
      set { mPathTranslator = value; }
    }

    public IFileService FileService {
      get { return mFileService; }
      set { mFileService = value; }
    }

    public DefaultFileHandler() {
      mAcceptableNames.Add("index.html");
      mAcceptableNames.Add("index.htm");
      mAcceptableNames.Add("default.html");
      mAcceptableNames.Add("default.htm");
    }

    /// <summary>
    /// Returns the bare name such as "index.html", not the translated path, because Process builds
    /// the redirect URI from it. An empty string means no candidate exists.
    /// </summary>
    private String FindDefaultFile() {
      var found = "";
      foreach (var fn in mAcceptableNames) {
        var path = mPathTranslator.Translate("/" + fn);
        if (mFileService.Get(path) != null) {
          found = fn;
          Log.Debug("Found default file name of {0}", path);
          break;
        }
      }
      return found;
    }

    void IHttpRequestHandler.Process(IHttpRequestHandlingContext context) {
      // Only the exact path "/" qualifies. The && keeps the file lookup from running for other
      // paths, and when the condition fails context.Response is left unchanged.
      if (context.Request.Path == "/" && IsDefaultFileExist) {
        var response = new HttpResponse(HttpResponseStatus.TemporaryRedirect);
        var newUri = "/" + mDefaultFilename;
        response.Headers["Location"] = newUri;
        response.Body.Writer.WriteLine(String.Format("I have moved to a new location: {0}", newUri));
        context.Response = response;
      }
    }
  }
}
