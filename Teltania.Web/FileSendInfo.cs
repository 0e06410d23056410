/*
 * Holds the state of one file send: the context, resource, read buffer, and the current offset,
 * chunk length and end position. Instances are pooled, so each object allocates its 100000-byte
 * buffer once and reuses it across requests.
 */
using System;
using Teltania.Net.Http;
using Teltania.IO;

namespace Teltania.Web {
	public class FileSendInfo: PoolableObject {
		public const int BufferSize = 100000; // send file in 100 KB chunks
		public IHttpRequestHandlingContext Context;
		public long Offset;
		public long Length;
		public long TotalLength;
		public string Uri;
		public string AbsoluteLocalFilePath;
		public string FileExtension;
		public byte[] Buffer;
		public bool KeepAlive;
		public bool SendAllAtOnce = true;
		public bool AutoSend = true;
		public IFileResource Resource;
		public bool IsPartialContent;

		
		public FileSendInfo() {
			Buffer = new byte[BufferSize];
		}
		public override string ToString() {
			// Uri is never set by FileHandlerBase, so that part of this text can be empty there.
			return "Offset: " + Offset.ToString("#,#0") + " Length: " + Length.ToString("#,#0") + " TotalLength: " + TotalLength.ToString("#,#0") + " Uri: " + Uri;
		}
	}
}
