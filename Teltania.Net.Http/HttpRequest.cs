using System;

namespace Teltania.Net.Http
{
	public interface IHttpRequest
	{
		string Method { get; }
		/// <summary>
		/// The URL-encoded path, without the query string.
		/// </summary>
		string Path { get; }
		string Version { get; }
		HttpHeaders Headers { get; }
		byte[] Body { get; }
		/// <summary>
		/// Read from the Connection header each time, so a handler may change it; without one,
		/// HTTP/1.1 keeps the connection and HTTP/1.0 does not.
		/// </summary>
		bool KeepAlive { get; }
	}

	public class HttpRequest : IHttpRequest
	{
		private HttpHeaders mHeaders = new HttpHeaders();

		public string Method { get; set; }
		public string Path { get; set; }
		public string Version { get; set; }
		public byte[] Body { get; set; }

		public HttpHeaders Headers
		{
			get { return mHeaders; }
		}

		public bool KeepAlive
		{
			get
			{
				string connection = mHeaders[HttpRequestHeaderNames.Connection];
				if (connection != null)
				{
					if (connection.IndexOf(HttpConnectionValues.Close, StringComparison.OrdinalIgnoreCase) >= 0)
						return false;
					if (connection.IndexOf(HttpConnectionValues.KeepAlive, StringComparison.OrdinalIgnoreCase) >= 0)
						return true;
				}
				return Version == HttpVersionValues.Version_1_1;
			}
		}
	}

	public class HttpRequestHeaderNames
	{
		public static string
		Connection = "Connection",
		Content_Length = "Content-Length",
		If_Modified_Since = "If-Modified-Since",
		Range = "Range";
	}

	public class HttpVersionValues
	{
		public static string
		Version_1_0 = "HTTP/1.0",
		Version_1_1 = "HTTP/1.1";
	}

	public class HttpConnectionValues
	{
		public static string
		KeepAlive = "keep-alive",
		Close = "close";
	}
}
