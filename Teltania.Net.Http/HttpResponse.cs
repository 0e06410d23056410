/*
 * Models an outgoing HTTP response and writes it to a context writer. Header-backed properties
 * read and write entries in the HttpHeaders collection by the names in HttpResponseHeaderNames.
 * Version and status live in fields that default to HttpVersionValues.Version_1_1 and OK.
 * OnSerialize writes the status line, a Content-Length derived by OnGetBodyLength, the headers, a
 * blank line, then any body bytes. The reason phrase comes from HttpResponseStatusCodeAsText, one
 * shared table filled from the HttpResponseStatus names.
 */
using System;
using System.Text;

using Teltania.IO;
using Teltania.Net;
using Teltania.Collections;

namespace Teltania.Net.Http
{
	public class HttpResponse : HttpMessageBase, IHttpResponse
	{
		public HttpResponse()
		{
		}
		public HttpResponse(HttpResponseStatus status)
		{
			mStatus = status;
		}

        public HttpHeaders Headers
		{
			get
			{
				return mHeaders;
			}
			set
			{
				mHeaders = value;
			}
		}

		public IHttpBody	Body
		{
			get
			{
				return mBody;
			}
		}
		private string mVersion = HttpVersionValues.Version_1_1;
        public string Version
        {
            get
            {
                return mVersion;
            }
            set
            {
                mVersion = value;
            }
        }

		public string DateAsText
		{
			get
			{
				return Headers[HttpResponseHeaderNames.Date];
			}
			set
			{
				Headers[HttpResponseHeaderNames.Date] = value;
			}
		}

		public DateTime Date
		{
			get
			{
				// Parsing uses the invariant culture, so the RFC 1123 text written by the setter
				// reads back the same whatever the machine's culture.
				return DateTime.Parse(DateAsText, System.Globalization.CultureInfo.InvariantCulture);
			}
			set
			{
				// The "r" format gives the RFC 1123 pattern with a "GMT" suffix, so the value is
				// converted to UTC first.
				DateAsText = string.Format("{0:r}", value.ToUniversalTime());
			}
		}	

		public string Server
		{
			get
			{
				return Headers[HttpResponseHeaderNames.Server];
			}
			set
			{
				Headers[HttpResponseHeaderNames.Server] = value;
			}

		}

		public string ContentType
		{
			get
			{
				return Headers[HttpResponseHeaderNames.Content_Type];
			}
			set
			{
				Headers[HttpResponseHeaderNames.Content_Type] = value;
			}
		}

		public long ContentLength
		{
			get
			{
				// No length is stored here: the getter re-derives it each time, so a value given
				// to the setter becomes a header that then overrides the body's own length.
				return OnGetBodyLength();
			}
			set
			{
				Headers[HttpResponseHeaderNames.Content_Length] = value.ToString();
			}
		}

		private HttpResponseStatus mStatus = HttpResponseStatus.OK;
		public HttpResponseStatus Status
		{
			get
			{
				return mStatus;
			}
			set
			{
				mStatus = value;
			}
		}

		/// <summary>
		/// Content-Length is set from OnGetBodyLength before the headers are written: an explicit
		/// Content-Length header wins, else the body's length. A blank line ends the headers in both
		/// branches, and WriteLine ends each line with CRLF.
		/// </summary>
		protected override void OnSerialize(IContextWriter writer)
		{
            if (mBody.HasData)
            {
                long contLen = OnGetBodyLength();
                writer.WriteLine(string.Format("{0} {1} {2}", mVersion, (int)mStatus, HttpResponseStatusCodeAsText.GetText(mStatus)));
                mHeaders[HttpRequestHeaderNames.Content_Length] = contLen.ToString();
                mHeaders.Serialize(writer);
                writer.WriteLine("");
                // The body is written straight from its backing array, from StartOffset for Length
                // bytes; Length is narrowed to int for WriteBytes.
                HttpBody b = (HttpBody)mBody;
                IHasByteArray bytes = b;
                writer.WriteBytes(bytes.Buffer, bytes.StartOffset, (int)b.Length);
            }
            else
            {
                writer.WriteLine(string.Format("{0} {1} {2}", mVersion, (int)mStatus, HttpResponseStatusCodeAsText.GetText(mStatus)));
                // With no body data, the header still gets a value, so a response without an
                // explicit header and with an empty body sends a length of 0.
                mHeaders[HttpResponseHeaderNames.Content_Length] = OnGetBodyLength().ToString();
                mHeaders.Serialize(writer);
                writer.WriteLine("");
            }
		}

		/// <summary>
		/// For example, a header of "512" gives 512 even if the body holds 100 bytes; with no
		/// header and a 100-byte body it gives 100; with neither it gives 0. A non-numeric header
		/// makes long.Parse throw a FormatException.
		/// </summary>
		protected override long OnGetBodyLength()
		{
			long contLen = 0;
			string s = Headers[HttpResponseHeaderNames.Content_Length];
			if(!string.IsNullOrEmpty(s))
			{
				contLen = long.Parse(s);
			}
			else if(mBody != null)
			{
				contLen = mBody.Length;
			}
			return contLen;
		}
	}

    public class HttpResponseHeaderNames
    {
        public HttpResponseHeaderNames()
        {
        }
        public static string
        Accept_Ranges = "Accept-Ranges",
        Age = "Age",
        Allow = "Allow",
        Connection = "Connection",

        Cache_Control = "Cache-Control",
        Content_Encoding = "Content-Encoding",
        Content_Language = "Content-Language",
        Content_Length = "Content-Length",
        Content_Location = "Content-Location",
        Content_Disposition = "Content-Disposition",
        Content_MD5 = "Content-MD5",
        Content_Range = "Content-Range",
        Content_Type = "Content-Type",
        Date = "Date",

        ETag = "ETag",
        Expires = "Expires",
        Last_Modified = "Last-Modified",
        Link = "Link",
        Location = "Location",
        Pragma = "Pragma",
        Proxy_Authenticate = "Proxy-Authenticate",
        Refresh = "Refresh",
        Retry_After = "Retry-After",
        Server = "Server",
        Set_Cookie = "Set-Cookie",
        Trailer = "Trailer",
        Transfer_Encoding = "Transfer-Encoding",
        Vary = "Vary",
        Via = "Via",
        WWW_Authenticate = "WWW-Authenticate";
    }

    public class HttpResponseStatusCodeAsText
    {
        private Teltania.Collections.IntDictionary<string> mTexts = new Teltania.Collections.IntDictionary<string>();


        /// <summary>
        /// Private, so the only instance is the one created by StatusCodeAsTextCreator, and
        /// Populate runs just once.
        /// </summary>
        private HttpResponseStatusCodeAsText()
        {
            Populate();
        }

        public static string GetText(HttpResponseStatus status)
        {
            return Instance.mTexts[(int)status];
        }

        public static string GetText(int statusCode)
        {
            return Instance.mTexts[statusCode];
        }

        private static HttpResponseStatusCodeAsText Instance
        {
            get
            {
                return StatusCodeAsTextCreator.CreatorInstance;
            }
        }
        /// <summary>
        /// The instance sits in a nested type's static field; the runtime runs that type's
        /// initializer once, so the table is built a single time on behalf of every GetText caller.
        /// </summary>
        private sealed class StatusCodeAsTextCreator
        {
            static readonly HttpResponseStatusCodeAsText mInstance = new HttpResponseStatusCodeAsText();

            static public HttpResponseStatusCodeAsText CreatorInstance
            {
                get{return mInstance;}
            }
        }

        private void Populate()
        {
            // Each enum name is split into words to form its phrase and stored under its numeric
            // value; if two names share a value, the later one overwrites the earlier.
            foreach (var name in EnumHelper.GetNames(typeof(HttpResponseStatus)))
            {
                string separatedName = name.SeparateAndPadWords();
                HttpResponseStatus status = name.Parse<HttpResponseStatus>();
                int code = (int)status;

                mTexts[code] = separatedName;
            }

            // These run after the loop, so they replace the split-name phrases for codes whose
            // standard text differs from the enum name's words.
            mTexts[(int)HttpResponseStatus.OK] = "OK";
            mTexts[(int)HttpResponseStatus.NonAuthoritative] = "Non-Authoritative Information";
            mTexts[(int)HttpResponseStatus.RequestURITooLong] = "Request URI Too Long";
            mTexts[(int)HttpResponseStatus.Unused] = "Unused";

        }
    }
}
