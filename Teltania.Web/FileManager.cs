/*
 * Maps request URIs to files under ContentPath and reads their bytes from an offset. The first
 * successful lookup of a URI is cached as a FileToken holding the local path and the size seen at
 * that moment. URIs with no file are not cached, so they are checked again on each call. Exists,
 * Read and GetSize all go through GetToken.
 */
namespace Teltania.Web {
  using System;
  using System.IO;

  using Teltania.Collections;

  internal class FileManager : IFileManager {
    private Dictionary<String, FileToken> mTokens = new Dictionary<String, FileToken>();
    /// <summary>
    /// Guards only mTokens, while file checks run outside the lock. Concurrent first lookups of one
    /// URI may each build a token, and the later store replaces the earlier.
    /// </summary>
    private volatile Object mSyncRoot = new Object();
    private String mContentPath;

    public String ContentPath {
      get { return mContentPath; }
      set {
        if (value.EndsWith("\\"))
          value = value.Substring(0, value.Length - 1);

        mContentPath = value;
      }
    }

    private String GetLocalPath(String uri) {
      return ((IPathTranslator)new UriToLocalPathTranslator() { Root = mContentPath }).Translate(uri);
    }

    private FileToken GetToken(String uri) {
      FileToken token;
      lock (mSyncRoot) {
        token = mTokens[uri];
      }
      if (token == null) {
        var local = GetLocalPath(uri);
        if (File.Exists(local)) {
          var fi = new FileInfo(local);

          var ft = new FileToken() {
            LocalPath = local,
            Uri = uri,
            FileSize = fi.Length,
          };

          lock (mSyncRoot) {
            mTokens[uri] = ft;
          }

          token = ft;
        }
      }
      return token;
    }

    Boolean IFileManager.Exists(String uri) {
      return (GetToken(uri) != null);
    }

    Int32 IFileManager.Read(String uri, Byte[] buffer, Int64 offset, Int32 count) {
      var n = 0;
      var ft = GetToken(uri);
      if (ft != null) {
        FileStream fis = null;
        try {
          // Opens a new stream on each call. ReadWrite sharing lets the read go ahead while
          // another process has the file open for writing.
          fis = new FileStream(ft.LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
          fis.Seek(offset, SeekOrigin.Begin);
          n = fis.Read(buffer, 0, count);
        }
        catch (Exception ex) {
          // -1 marks an I/O failure, distinct from 0, which means an unknown URI or a read at end
          // of file.
          n = -1;
          Log.Error(ex);
        }
        finally {
          if (fis != null)
            fis.Close();
        }
      }
      return n;
    }

    void IFileManager.Complete(String uri) {

    }

    Int64 IFileManager.GetSize(String uri) {
      var token = GetToken(uri);
      if (token == null)
        return 0;

      return token.FileSize;
    }

    private class FileToken {
      public String Uri;
      public String LocalPath;
      public Int64 FileSize;
    }
  }
}
