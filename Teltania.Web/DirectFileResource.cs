/*
 * Reads a byte range from the local file named by the resource's Uri. It opens and closes the file
 * on every call and turns exceptions into a FileReadStatus.
 */
namespace Teltania.Web {
  using System;
  using System.IO;

  public class DirectFileResource : FileResourceBase {
    protected override FileReadStatus OnRead(Byte[] buffer, Int64 fileOffset, Int32 bytesToRead, out Int32 actualBytesRead) {
      var result = FileReadStatus.Success;
      FileStream fs = null;
      lock (this) {
        try {
          var path = Uri;
          fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
          fs.Seek(fileOffset, SeekOrigin.Begin);
          // This can return fewer than bytesToRead bytes, and returns 0 when fileOffset is at or
          // past the end of the file.
          actualBytesRead = fs.Read(buffer, 0, bytesToRead);

          result = FileReadStatus.Success;
        }
        catch (Exception ex) {
          // A missing directory does not throw FileNotFoundException, so it falls through to
          // Other.
          if (ex is FileNotFoundException)
            result = FileReadStatus.NotFound;
          else if (ex is UnauthorizedAccessException)
            result = FileReadStatus.NotAllowed;
          else
            result = FileReadStatus.Other;

          actualBytesRead = 0;
        }
        finally {
          if (fs != null)
            fs.Close();
        }
      }
      return result;
    }
  }
}
