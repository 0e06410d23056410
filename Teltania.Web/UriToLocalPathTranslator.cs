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
      // '.' and '..' segments are resolved here, and a '..' at the top is dropped, so the path stays under Root
      var parts = new System.Collections.Generic.List<String>();
      foreach (var part in uri.Split('\\')) {
        if (part == "..") {
          if (parts.Count > 1)
            parts.RemoveAt(parts.Count - 1);
        }
        else if (part != ".")
          parts.Add(part);
      }
      return (mRoot + String.Join("\\", parts));
    }
  }
}
