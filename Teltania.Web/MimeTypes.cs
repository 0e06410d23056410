/*
 * Maps lowercase file extensions, dot included, to Content-Type values and fills in a built-in
 * table when constructed. The keys match the form that System.IO.Path.GetExtension produces after
 * lowercasing, such as ".mp4", which is how FileHandlerBase looks them up. Any extension not
 * listed falls back to the "default" key, which maps to text/html here.
 */
using Teltania.Collections;

namespace Teltania.Web {
	public class MimeTypes: StringDictionary<string>, IMimeTypes {
		public void AddDefaultMimeTypes() {
			// SendFile indexes "default" directly for unknown extensions, so removing this entry
			// breaks those requests.
			Add("default", "text/html");
			Add(".txt", "text/plain");
			Add(".html", "text/html");
			Add(".htm", "text/html");
			Add(".jpg", "image/jpg");
			Add(".jpeg", "image/jpg");
			Add(".bmp", "image/bmp");
			Add(".gif", "image/gif");
			Add(".png", "image/png");
			Add(".ico", "image/vnd.microsoft.icon");
			Add(".css", "text/css");
			Add(".gzip", "application/x-gzip");
			Add(".zip", "multipart/x-zip");
			Add(".tar", "application/x-tar");
			Add(".pdf", "application/pdf");
			Add(".rtf", "application/rtf");
			Add(".xls", "application/vnd.ms-excel");
			Add(".ppt", "application/vnd.ms-powerpoint");
			Add(".doc", "application/msword");
			Add(".js", "application/javascript");
			Add(".au", "audio/basic");
			Add(".snd", "audio/basic");
			Add(".es", "audio/echospeech");
			Add(".mp3", "audio/mpeg");
			Add(".mp2", "audio/mpeg");
			Add(".mid", "audio/midi");
			Add(".wav", "audio/x-wav");
			Add(".swf", "application/x-shockwave-flash");
			Add(".avi", "video/avi");
			Add(".rm", "audio/x-pn-realaudio");
			Add(".ram", "audio/x-pn-realaudio");
			Add(".aif", "audio/x-aiff");
			Add(".flv", "video/x-flv");
			Add(".m4v", "video/x-m4v");
			Add(".m3u", "audio/x-mpegurl");
			Add(".m1v", "video/mpeg");
			Add(".mp4", "video/mp4");
			Add(".ogg", "video/ogg");
			Add(".ogm", "video/ogg");
			Add(".ogv", "video/ogg");
			Add(".webm", "video/webm");
		}

		public MimeTypes() {
			AddDefaultMimeTypes();
		}
	}
}
