using System;

using Teltania.IO;
using Teltania.Net;

namespace Teltania.Net.Http
{
	/// <summary>
	/// Headers and body shared by HTTP messages; subclasses write the wire form.
	/// </summary>
	public abstract class HttpMessageBase : ISerializableMessage
	{
		protected HttpHeaders mHeaders = new HttpHeaders();
		protected IHttpBody mBody = new HttpBody();

		public void Serialize(IContextWriter writer)
		{
			OnSerialize(writer);
		}

		protected abstract void OnSerialize(IContextWriter writer);

		protected abstract long OnGetBodyLength();
	}

	public interface IHttpResponse
	{
	}

	/// <summary>
	/// Response whose wire form is the body bytes alone, for the chunks that follow a response
	/// already sent with its headers.
	/// </summary>
	public class BodyOnlyHttpResponse : HttpResponse
	{
		public BodyOnlyHttpResponse()
		{
		}

		protected override void OnSerialize(IContextWriter writer)
		{
			if (mBody.HasData)
			{
				IHasByteArray bytes = (HttpBody)mBody;
				writer.WriteBytes(bytes.Buffer, bytes.StartOffset, (int)mBody.Length);
			}
		}
	}
}
