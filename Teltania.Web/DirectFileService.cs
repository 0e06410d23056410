/*
 * Returns a DirectFileResource for an existing local file, or null. The last-write time is cut to
 * whole seconds, so 10:15:30.742 becomes 10:15:30.
 */
namespace Teltania.Web {
  using System;
  using System.IO;

  public class DirectFileService : IFileService {
    IFileResource IFileService.Get(String uri) {
      IFileResource resource = null;
      if (File.Exists(uri)) {
        var fi = new FileInfo(uri);
        var dt = fi.LastWriteTime;
        resource = new DirectFileResource() {
          Uri = uri,
          Size = fi.Length,
          LastModified = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second),
        };
      }
      return resource;
    }
  }
}
