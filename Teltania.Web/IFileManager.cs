/*
 * Declares existence, size, ranged read and completion operations for files addressed by a uri
 * string.
 */
using Teltania.Net.Http;

namespace Teltania.Web {
    public interface IFileManager {
        bool Exists(string uri);
        int Read(string uri, byte[] buffer, long offset, int count);
        void Complete(string uri);
        long GetSize(string uri);
    }
}
