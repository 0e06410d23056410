using System;

using Teltania.Net;

namespace Teltania.Net.Http
{
	public interface IHttpRequestHandler
	{
		void Process(IHttpRequestHandlingContext context);
	}

	/// <summary>
	/// One request on its way through the handlers. A handler answers by setting Response or
	/// ResponseStatus, or by clearing AutoSend when it sends on Channel itself.
	/// </summary>
	public interface IHttpRequestHandlingContext
	{
		IHttpRequest Request { get; }
		HttpResponse Response { get; set; }
		HttpResponseStatus? ResponseStatus { get; set; }
		IChannel Channel { get; }
		bool AutoSend { get; set; }
	}

	public class HttpRequestHandlingContext : IHttpRequestHandlingContext
	{
		private IHttpRequest mRequest;
		private IChannel mChannel;

		public HttpRequestHandlingContext(IHttpRequest request, IChannel channel)
		{
			mRequest = request;
			mChannel = channel;
			AutoSend = true;
		}

		public IHttpRequest Request
		{
			get { return mRequest; }
		}

		public IChannel Channel
		{
			get { return mChannel; }
		}

		public HttpResponse Response { get; set; }
		public HttpResponseStatus? ResponseStatus { get; set; }
		public bool AutoSend { get; set; }
	}
}
