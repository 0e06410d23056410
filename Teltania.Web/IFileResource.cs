/*
 * Describes a file that can be served: its uri, size, modification time and ETag, plus reads at an
 * offset that report a status and the bytes read.
 */
using System;
using Teltania.Net.Http;

namespace Teltania.Web {
	public enum FileReadStatus {
	    Success,
		NotFound,
		NotAllowed,
		Other
	}
	public interface IFileResource {
		string Uri { get; }
		long Size { get; }
		DateTime LastModified { get; }
		string ETag { get; }
		FileReadStatus Read(byte[] buffer, long fileOffset, int bytesToRead, out int actualBytesRead);
	}
}
