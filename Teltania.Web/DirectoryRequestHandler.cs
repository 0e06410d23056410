/*
 * Serves an HTML index page for a request path that maps to a local directory. The path is
 * URL-decoded and translated through PathTranslator. The page lists a header row, then an optional
 * parent-folder row, then sorted folders and sorted files, skipping hidden entries. The Type cell
 * for each file comes from MimeTypes, looked up by extension. If the directory does not exist, the
 * context is left untouched; if listing fails, a status is set on the context instead of a
 * response.
 */
namespace Teltania.Web {
  using System;
  using System.IO;
  using System.Net;

  using Teltania.Collections;
  using Teltania.IO;
  using Teltania.Net.Http;

  public class DirectoryRequestHandler : IHttpRequestHandler {
    private IPathTranslator mPathTranslator;
    private IFileService mFileService;
    private IMimeTypes mMimeTypes;

    public IPathTranslator PathTranslator {
      get { return mPathTranslator; }
      set { mPathTranslator = value; }
    }

    public IFileService FileService {
      get { return mFileService; }
      set { mFileService = value; }
    }

    public IMimeTypes MimeTypes {
      get { return mMimeTypes; }
      set { mMimeTypes = value; }
    }

    void IHttpRequestHandler.Process(IHttpRequestHandlingContext context) {
      var uenc = context.Request.Path;
      // Decoding comes before translation so that escaped names such as %20 map to the real
      // directory. The decoded text feeds the title and the links, and each link is encoded again
      // before it is written.
      var udec = UrlEscape.Decode(uenc);
      var dir = mPathTranslator.Translate(udec);
      // Forces a trailing slash so child links can be built by plain concatenation. For example,
      // /docs becomes /docs/, and a file a.txt links to /docs/a.txt.
      var folderHref = udec.EndsWith("/") ? udec : (udec + "/");
      if (Directory.Exists(dir)) {
        // The page is written into this response's body and is handed to the context only after
        // the whole listing succeeds.
        HttpResponse response = new HttpResponse();
        try {
          var sb = response.Body.Writer;
          // The decoded path is HTML-encoded here, which is why title is used as is in both the
          // title and h1 elements.
          var title = String.Format("Index of {0}", WebUtility.HtmlEncode(udec));
          response.ContentType = "text/html";
          sb.WriteLine("<!DOCTYPE html>");
          sb.WriteLine("<html>");
          sb.WriteLine("<head>");
          sb.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">");
          // Inline CSS that lays out the table and gives the icon, dir, file and up link classes
          // their images.
          sb.Write(StyleSection, StringMode.Exact);
          sb.WriteLine(String.Format("<title id=\"title\">{0}</title>", title));
          sb.WriteLine("</head>");
          sb.WriteLine("<body>");
          sb.WriteLine("<h1 id=\"header\">" + title + "</h1>");
          sb.WriteLine("<table id=\"table\">");
          sb.WriteLine("<tbody>");
          sb.WriteLine("<tr class=\"header\">");
          sb.WriteLine("<td>Name</td>");
          sb.WriteLine("<td class=\"detailsColumn\">Size</td>");
          sb.WriteLine("<td class=\"detailsColumn\">Type</td>");
          sb.WriteLine("<td class=\"detailsColumn\">Date Modified</td>");
          sb.WriteLine("</tr>");
          sb.WriteLine("</tbody>");
          // The root has no parent, so the parent row is left out when folderHref is exactly "/".
          if (folderHref != "/") {
            sb.WriteLine("<tbody>");
            sb.WriteLine("<tr>");
            sb.WriteLine("<td>");
            var name = "[Parent Folder]";
            var up = new UrlParser();
            up.Parse(folderHref);
            var href = "/";
            // Rebuilds the path from every parsed part except the last, which gives the level
            // above. If Parts holds the path segments, /docs/img/ yields the href /docs/.
            for (var i = 0; i < (up.Parts.Count - 1); i++)
              href = (href + up.Parts[i] + "/");
            href = UrlEscape.Encode(href);
            sb.Write(String.Format("<a class=\"icon up\" href=\"{0}\">{1}</a>", href, name), StringMode.Exact);
            sb.WriteLine("</td>");
            sb.WriteLine("<td></td>");
            sb.WriteLine("<td class=\"detailsColumn\">Reference</td>");
            sb.WriteLine("");
            sb.WriteLine("</tr>");
            sb.WriteLine("</tbody>");
          }
          // Folders are listed before files. Each group is sorted by full local path, which orders
          // entries by name because they all share the same parent.
          var dirs = Directory.GetDirectories(dir);
          var sdirs = new List<String>(dirs);
          sdirs.Sort();
          foreach (var d in sdirs) {
            var di = new DirectoryInfo(d);

            // Entries with the Hidden attribute are skipped and never appear on the page.
            if ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) {
              sb.WriteLine("<tr>");
              sb.WriteLine("<td>");
              var name = Path.GetFileName(d);
              // Folder links end in a slash, the same form folderHref takes for the next level
              // down.
              var href = folderHref + name + "/";
              href = UrlEscape.Encode(href);
              sb.Write(String.Format("<a class=\"icon dir\" href=\"{0}\">{1}</a>", href, WebUtility.HtmlEncode(name)), StringMode.Exact);
              sb.WriteLine("</td>");
              sb.WriteLine("<td></td>");
              sb.WriteLine("<td class=\"detailsColumn\">Folder</td>");
              // The date is written as the default DateTime text of the current culture.
              sb.WriteLine(String.Format("<td class=\"detailsColumn\">{0}</td>", di.LastWriteTime));
              sb.WriteLine("</tr>");
            }
          }
          var files = Directory.GetFiles(dir);
          var sfiles = new List<String>(files);
          sfiles.Sort();
          foreach (var f in sfiles) {
            var fi = new FileInfo(f);

            if ((fi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) {
              sb.WriteLine("<tr>");
              sb.WriteLine("<td>");
              var name = Path.GetFileName(f);
              var href = (folderHref + name);
              href = UrlEscape.Encode(href);
              sb.Write(String.Format("<a class=\"icon file\" href=\"{0}\">{1}</a>", href, WebUtility.HtmlEncode(name)), StringMode.Exact);
              sb.WriteLine("</td>");
              // Uses a custom format with group separators, so 1234567 shows as 1,234,567 in a
              // culture that groups with commas. A zero-byte file shows an empty cell.
              sb.WriteLine(String.Format("<td class=\"detailsColumn\">{0:#,##}</td>", fi.Length));
              var ext = Path.GetExtension(f);
              // Path.GetExtension keeps the leading dot, as in ".txt", so MimeTypes must be keyed
              // the same way. An unknown or empty extension shows the HTML-encoded extension
              // itself.
              if (mMimeTypes.ContainsKey(ext))
                sb.WriteLine(String.Format("<td class=\"detailsColumn\">{0}</td>", mMimeTypes[ext]));
              else
                sb.WriteLine(String.Format("<td class=\"detailsColumn\">{0}</td>", WebUtility.HtmlEncode(ext)));

              sb.WriteLine(String.Format("<td class=\"detailsColumn\">{0}</td>", fi.LastWriteTime));
              sb.WriteLine("</tr>");
            }
          }
          sb.WriteLine("</table>");
          sb.WriteLine("</body>");
          sb.WriteLine("</html>");
          // Assigned only after the closing tags are written, so a partial page is never handed to
          // the context.
          context.Response = response;
        }
        catch (Exception ex) {
          // On failure the context gets a status code rather than a response. For example, a
          // folder the process may not read yields Unauthorized.
          response = new HttpResponse();
          if (ex is UnauthorizedAccessException)
            context.ResponseStatus = HttpResponseStatus.Unauthorized;
          else if (ex is FileNotFoundException)
            context.ResponseStatus = HttpResponseStatus.NotFound;
          else
            context.ResponseStatus = HttpResponseStatus.InternalServerError;
        }
      }
    }

    /// <summary>
    /// Embedded stylesheet with data-URI PNG icons, written verbatim into the head of every listing
    /// page.
    /// </summary>
    private const String StyleSection = "<style>\r\n\r\n  h1 {\r\n    border-bottom: 1px solid #c0c0c0;\r\n    margin-bottom: 10px;\r\n    padding-bottom: 10px;\r\n    white-space: nowrap;\r\n  }\r\n\r\n  table {\r\n    border-collapse: collapse;\r\n  }\r\n\r\n  tr.header {\r\n    font-weight: bold;\r\n  }\r\n\r\n  td.detailsColumn {\r\n    padding-left: 2em;\r\n    text-align: right;\r\n    white-space: nowrap;\r\n  }\r\n\r\n  a.icon {\r\n    padding-left: 1.5em;\r\n    text-decoration: none;\r\n  }\r\n\r\n  a.icon:hover {\r\n    text-decoration: underline;\r\n  }\r\n\r\n  a.file {\r\n    background : url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAABnRSTlMAAAAAAABupgeRAAABHUlEQVR42o2RMW7DIBiF3498iHRJD5JKHurL+CRVBp+i2T16tTynF2gO0KSb5ZrBBl4HHDBuK/WXACH4eO9/CAAAbdvijzLGNE1TVZXfZuHg6XCAQESAZXbOKaXO57eiKG6ft9PrKQIkCQqFoIiQFBGlFIB5nvM8t9aOX2Nd18oDzjnPgCDpn/BH4zh2XZdlWVmWiUK4IgCBoFMUz9eP6zRN75cLgEQhcmTQIbl72O0f9865qLAAsURAAgKBJKEtgLXWvyjLuFsThCSstb8rBCaAQhDYWgIZ7myM+TUBjDHrHlZcbMYYk34cN0YSLcgS+wL0fe9TXDMbY33fR2AYBvyQ8L0Gk8MwREBrTfKe4TpTzwhArXWi8HI84h/1DfwI5mhxJamFAAAAAElFTkSuQmCC ) left top no-repeat;\r\n  }\r\n\r\n  a.dir {\r\n    background : url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAd5JREFUeNqMU79rFUEQ/vbuodFEEkzAImBpkUabFP4ldpaJhZXYm/RiZWsv/hkWFglBUyTIgyAIIfgIRjHv3r39MePM7N3LcbxAFvZ2b2bn22/mm3XMjF+HL3YW7q28YSIw8mBKoBihhhgCsoORot9d3/ywg3YowMXwNde/PzGnk2vn6PitrT+/PGeNaecg4+qNY3D43vy16A5wDDd4Aqg/ngmrjl/GoN0U5V1QquHQG3q+TPDVhVwyBffcmQGJmSVfyZk7R3SngI4JKfwDJ2+05zIg8gbiereTZRHhJ5KCMOwDFLjhoBTn2g0ghagfKeIYJDPFyibJVBtTREwq60SpYvh5++PpwatHsxSm9QRLSQpEVSd7/TYJUb49TX7gztpjjEffnoVw66+Ytovs14Yp7HaKmUXeX9rKUoMoLNW3srqI5fWn8JejrVkK0QcrkFLOgS39yoKUQe292WJ1guUHG8K2o8K00oO1BTvXoW4yasclUTgZYJY9aFNfAThX5CZRmczAV52oAPoupHhWRIUUAOoyUIlYVaAa/VbLbyiZUiyFbjQFNwiZQSGl4IDy9sO5Wrty0QLKhdZPxmgGcDo8ejn+c/6eiK9poz15Kw7Dr/vN/z6W7q++091/AQYA5mZ8GYJ9K0AAAAAASUVORK5CYII= ) left top no-repeat;\r\n  }\r\n\r\n  a.up {\r\n    background : url(data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAYAAAAf8/9hAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAAmlJREFUeNpsU0toU0EUPfPysx/tTxuDH9SCWhUDooIbd7oRUUTMouqi2iIoCO6lceHWhegy4EJFinWjrlQUpVm0IIoFpVDEIthm0dpikpf3ZuZ6Z94nrXhhMjM3c8895977BBHB2PznK8WPtDgyWH5q77cPH8PpdXuhpQT4ifR9u5sfJb1bmw6VivahATDrxcRZ2njfoaMv+2j7mLDn93MPiNRMvGbL18L9IpF8h9/TN+EYkMffSiOXJ5+hkD+PdqcLpICWHOHc2CC+LEyA/K+cKQMnlQHJX8wqYG3MAJy88Wa4OLDvEqAEOpJd0LxHIMdHBziowSwVlF8D6QaicK01krw/JynwcKoEwZczewroTvZirlKJs5CqQ5CG8pb57FnJUA0LYCXMX5fibd+p8LWDDemcPZbzQyjvH+Ki1TlIciElA7ghwLKV4kRZstt2sANWRjYTAGzuP2hXZFpJ/GsxgGJ0ox1aoFWsDXyyxqCs26+ydmagFN/rRjymJ1898bzGzmQE0HCZpmk5A0RFIv8Pn0WYPsiu6t/Rsj6PauVTwffTSzGAGZhUG2F06hEc9ibS7OPMNp6ErYFlKavo7MkhmTqCxZ/jwzGA9Hx82H2BZSw1NTN9Gx8ycHkajU/7M+jInsDC7DiaEmo1bNl1AMr9ASFgqVu9MCTIzoGUimXVAnnaN0PdBBDCCYbEtMk6wkpQwIG0sn0PQIUF4GsTwLSIFKNqF6DVrQq+IWVrQDxAYQC/1SsYOI4pOxKZrfifiUSbDUisif7XlpGIPufXd/uvdvZm760M0no1FZcnrzUdjw7au3vu/BVgAFLXeuTxhTXVAAAAAElFTkSuQmCC ) left top no-repeat;\r\n  }\r\n\r\n  #listingParsingErrorBox {\r\n    border: 1px solid black;\r\n    background: #fae691;\r\n    padding: 10px;\r\n    display: none;\r\n  }\r\n</style>";
  }
}
