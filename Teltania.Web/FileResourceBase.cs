/*
 * Holds a file's URI, size and last-write time, and passes reads to a subclass through OnRead.
 */
namespace Teltania.Web {
  using System;

  public abstract class FileResourceBase : IFileResource {
    private String mUri;
    private Int64 mSize;
    private DateTime mLastModified;

    public String Uri {
      get { return mUri; }
      set { mUri = value; }
    }

    public Int64 Size {
      get { return mSize; }
      set { mSize = value; }
    }

    public DateTime LastModified {
      get { return mLastModified; }
      set { mLastModified = value; }
    }

    /// <summary>
    /// Joins the size and the time text. For example, size 2048 gives "2048-" followed by
    /// LastModified in the current culture's format, so a change in either value changes the tag.
    /// </summary>
    public String ETag { get { return String.Format("{0}-{1}", mSize, mLastModified); } }

    public FileReadStatus Read(Byte[] buffer, Int64 fileOffset, Int32 bytesToRead, out Int32 actualBytesRead) {
      return OnRead(buffer, fileOffset, bytesToRead, out actualBytesRead);
    }

    protected abstract FileReadStatus OnRead(Byte[] buffer, Int64 fileOffset, Int32 bytesToRead, out Int32 actualBytesRead);
  }
}
