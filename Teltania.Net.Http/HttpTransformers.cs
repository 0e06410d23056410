/*
 * Sits in a channel's transformer chain between bytes and HTTP objects. The decoder appends each
 * received buffer to a per-channel MemoryStream kept in the session parameters, parses every
 * complete request it holds and keeps only the unparsed tail. The encoder serializes any
 * HttpMessageBase into a new ByteStream and wraps those bytes in an HttpBufferMessage.
 */
using System;
using System.IO;
using System.Text;

using Teltania.IO;
using Teltania.Net;
using Teltania.Collections;

namespace Teltania.Net.Http
{
	/// <summary>
	/// Turns received bytes into HttpRequests. Bytes are kept in the channel's session until a
	/// whole request (head and Content-Length body) is there; several whole requests give a List.
	/// </summary>
	internal class HttpRequestDecoder : IMessageTransformer
	{
		public object Transform(IChannel channel, object message)
		{
			IBinaryBufferMessage bytes = message as IBinaryBufferMessage;
			if (bytes == null)
				return message;

			ISessionParameters parameters = channel.Session.Parameters;
			// The decoder itself is the session key, so each channel keeps its own pending bytes.
			MemoryStream pending = parameters[this] as MemoryStream;
			if (pending == null)
			{
				pending = new MemoryStream();
				parameters[this] = pending;
			}
			pending.Write(bytes.Buffer, bytes.Offset, bytes.Count);

			// GetBuffer gives the internal array, which can be longer than the data, so length
			// bounds every scan.
			byte[] data = pending.GetBuffer();
			int length = (int)pending.Length;
			int start = 0;
			List requests = new List();
			HttpRequest request;
			while ((request = Parse(data, ref start, length)) != null)
				requests.Add(request);

			// Consumed bytes are dropped by copying the tail to a new stream: 120 buffered bytes
			// holding one 100-byte request leave 20.
			if (start > 0)
			{
				MemoryStream rest = new MemoryStream();
				rest.Write(data, start, length - start);
				parameters[this] = rest;
			}

			if (requests.Count == 0)
				return null;
			return requests.Count == 1 ? requests[0] : requests;
		}

		/// <summary>
		/// Parses the request starting at start, or gives null while it is incomplete.
		/// </summary>
		private static HttpRequest Parse(byte[] data, ref int start, int length)
		{
			int headEnd = -1;
			// Finds the blank line that ends the head; the test i + 3 < length keeps all four
			// reads in range.
			for (int i = start; i + 3 < length; i++)
			{
				if (data[i] == 13 && data[i + 1] == 10 && data[i + 2] == 13 && data[i + 3] == 10)
				{
					headEnd = i;
					break;
				}
			}
			if (headEnd < 0)
				return null;

			string[] lines = Encoding.UTF8.GetString(data, start, headEnd - start).Split(new string[] { "\r\n" }, StringSplitOptions.None);
			string[] requestLine = lines[0].Split(' ');
			HttpRequest request = new HttpRequest();
			request.Method = requestLine[0];
			// A bare "GET" still parses, with path "/" and version HTTP/1.0.
			string target = requestLine.Length > 1 ? requestLine[1] : "/";
			int query = target.IndexOf('?');
			request.Path = query < 0 ? target : target.Substring(0, query);
			request.Version = requestLine.Length > 2 ? requestLine[2] : HttpVersionValues.Version_1_0;
			for (int i = 1; i < lines.Length; i++)
			{
				int colon = lines[i].IndexOf(':');
				if (colon > 0)
					request.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
			}

			int bodyStart = headEnd + 4;
			int bodyLength;
			// A missing or non-numeric Content-Length leaves bodyLength at 0, so the request gets
			// an empty body.
			int.TryParse(request.Headers[HttpRequestHeaderNames.Content_Length], out bodyLength);
			// start stays put, so the same head is parsed again once more bytes arrive.
			if (length - bodyStart < bodyLength)
				return null;
			request.Body = new byte[bodyLength];
			Buffer.BlockCopy(data, bodyStart, request.Body, 0, bodyLength);
			start = bodyStart + bodyLength;
			return request;
		}
	}

	/// <summary>
	/// Serializes HttpResponses (and BodyOnlyHttpResponses) into an HttpBufferMessage; other
	/// messages pass unchanged.
	/// </summary>
	internal class HttpResponseEncoder : IMessageTransformer
	{
		public object Transform(IChannel channel, object message)
		{
			HttpMessageBase response = message as HttpMessageBase;
			if (response == null)
				return message;

			ByteStream stream = new ByteStream();
			response.Serialize(new ContextWriter(stream));
			HttpBufferMessage result = new HttpBufferMessage();
			result.AssignBuffer(stream.Buffer, stream.StartOffset, (int)stream.Length);
			return result;
		}
	}
}
