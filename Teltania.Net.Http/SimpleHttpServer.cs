using System;
using System.Net;

using Teltania.Net;
using Teltania.Net.Sockets.Tcp;
using Teltania.Collections;

namespace Teltania.Net.Http
{
	/// <summary>
	/// HTTP server over a TcpListener: each request goes to the RequestHandlers in order until one
	/// answers; with no answer the reply is 404. The connection stays open after the reply only
	/// when the request keeps it alive.
	/// </summary>
	public class SimpleHttpServer : SimpleServerBase
	{
		protected string mServerSignature = "TELTANIA Http Server";

		private TcpListener mListener = new TcpListener();
		private List<IHttpRequestHandler> mRequestHandlers = new List<IHttpRequestHandler>();
		private IPAddress mAddress = IPAddress.Any;
		private int mPort = 80;

		public SimpleHttpServer()
		{
			((IListener)mListener).Host = this;
			mListener.ListenOnEndpoint = new IPEndPoint(mAddress, mPort);
			IncomingTransformers.Push(new HttpRequestDecoder());
			OutgoingTransformers.Push(new HttpResponseEncoder());
		}

		public List<IHttpRequestHandler> RequestHandlers
		{
			get { return mRequestHandlers; }
		}

		/// <summary>
		/// The port to listen on; 80 by default.
		/// </summary>
		public int Port
		{
			get { return mPort; }
			set
			{
				mPort = value;
				mListener.ListenOnEndpoint = new IPEndPoint(mAddress, mPort);
			}
		}

		/// <summary>
		/// The address to listen on; any address by default, IPAddress.Loopback for this machine
		/// only.
		/// </summary>
		public IPAddress Address
		{
			get { return mAddress; }
			set
			{
				mAddress = value;
				mListener.ListenOnEndpoint = new IPEndPoint(mAddress, mPort);
			}
		}

		protected override IListener OnGetListener()
		{
			return mListener;
		}

		protected override void OnMessageReceived(IChannel channel, object message)
		{
			IHttpRequest request = (IHttpRequest)message;
			HttpRequestHandlingContext context = new HttpRequestHandlingContext(request, channel);
			foreach (IHttpRequestHandler handler in mRequestHandlers)
			{
				handler.Process(context);
				if (context.Response != null || context.ResponseStatus != null || !context.AutoSend)
					break;
			}

			if (context.AutoSend)
			{
				HttpResponse response = context.Response ?? new HttpResponse(context.ResponseStatus ?? HttpResponseStatus.NotFound);
				bool keepAlive = request.KeepAlive;
				response.Server = mServerSignature;
				response.Date = DateTime.Now;
				response.Headers[HttpResponseHeaderNames.Connection] = keepAlive ? HttpConnectionValues.KeepAlive : HttpConnectionValues.Close;
				channel.Send(response, (sender, sent, error) =>
				{
					if (error != null || !keepAlive)
						channel.Close();
				});
			}
		}
	}
}
