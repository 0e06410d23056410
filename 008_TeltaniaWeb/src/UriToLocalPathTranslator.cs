namespace Teltania.Web {
  using System;

  public class UriToLocalPathTranslator : IPathTranslator {
    private String mRoot;

    public String Root {
      get { return mRoot; }
      set {
        if (value.EndsWith("\\"))
          value = value.Substring(0, value.Length - 1);
        mRoot = value;
      }
    }

    String IPathTranslator.Translate(String uri) {
      uri = uri.Replace('/', '\\');
      return (mRoot + uri);
    }
  }
}
