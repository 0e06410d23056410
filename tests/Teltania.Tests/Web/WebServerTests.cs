/*
 * Drives a MediaServer and a plain WebServer on loopback with hand-written HTTP/1.1 requests.
 * ServerFixture builds a temporary folder and starts both servers once for every test in
 * WebServerTests. The folder holds a text file, an index page, a folder and file with '&' in their
 * names, a 250,000-byte patterned file, and one file beside the root. HelloModule adds a router
 * answering paths ending in .hello. Get reads each reply head up to the blank line and then
 * exactly Content-Length bytes, so replies on a kept-alive connection must line up byte for byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Teltania.Net.Http;
using Teltania.Web;
using Teltania.Web.Media;
using Xunit;

namespace Teltania.Tests.Web
{
    /// <summary>
    /// A folder served by a MediaServer (as the program starts it) and by a WebServer with a
    /// module, both on 127.0.0.1. Ports come from TELTANIA_TEST_PORT (see TcpTests.Port).
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The Guid keeps runs from colliding. The escape test builds its URL from this folder's
        /// name.
        /// </summary>
        public readonly String Root = Path.Combine(Path.GetTempPath(), "teltania-web-" + Guid.NewGuid().ToString("N"));
        public readonly byte[] Big = new byte[250000];
        public readonly int MediaPort;
        public readonly int WebPort;
        public readonly MediaServer Media = new MediaServer();
        public readonly WebServer Web = new WebServer();

        public ServerFixture()
        {
            // Offset 20 keeps clear of TcpTests' offsets. The later tests also use WebPort + 1 and
            // + 2, which are offsets 22 and 23.
            MediaPort = Teltania.Tests.Net.TcpTests.Port(20);
            WebPort = MediaPort + 1;

            Directory.CreateDirectory(Path.Combine(Root, "sub"));
            File.WriteAllText(Path.Combine(Root, "sub", "a.txt"), "hello");
            File.WriteAllText(Path.Combine(Root, "index.html"), "<p>home</p>");
            // Names with '&' check escaping in listing links and text.
            Directory.CreateDirectory(Path.Combine(Root, "R&D"));
            File.WriteAllText(Path.Combine(Root, "R&D", "x&y.txt"), "x");
            // This file sits beside the root, not inside it, and is the target of the
            // parent-segment test.
            File.WriteAllText(Root + "-outside.txt", "outside");
            for (var i = 0; i < Big.Length; i++)
                Big[i] = (byte)(i % 251);
            File.WriteAllBytes(Path.Combine(Root, "big.bin"), Big);

            Media.Root = Root;
            Media.Modules.Add(new HelloModule());
            Start(Media, MediaPort);
            Web.Root = Root;
            Web.Modules.Add(new HelloModule());
            Start(Web, WebPort);
        }

        /// <summary>
        /// This returns the error passed to the start callback, null on success. It fails the test
        /// if the callback does not arrive within ten seconds.
        /// </summary>
        public static Exception Start(WebServer server, int port)
        {
            server.Address = IPAddress.Loopback;
            server.Port = port;
            Exception error = null;
            var done = new ManualResetEvent(false);
            server.Start((sender, e) => { error = e; done.Set(); });
            Assert.True(done.WaitOne(10000), "server did not start");
            return error;
        }

        public void Dispose()
        {
            Media.Stop();
            Web.Stop();
            Directory.Delete(Root, true);
            File.Delete(Root + "-outside.txt");
        }
    }

    /// <summary>
    /// A caller's module: a router that sends *.hello requests to its handler.
    /// </summary>
    public class HelloModule : IWebServerModule, IHttpRequestHandler
    {
        public void Initialize(WebServer target)
        {
            var router = new ExtensionRequestRouter();
            // The key is ".HELLO" while requests use ".hello", and those requests are answered, so
            // the extension match ignores case.
            router.AddHandler(".HELLO", this);
            target.RequestHandlers.Add(router);
        }

        public void Process(IHttpRequestHandlingContext context)
        {
            // Throwing here lets a test check that a failing handler closes only its own
            // connection.
            if (context.Request.Path == "/fail.hello")
                throw new InvalidOperationException("a failed request");
            var response = new HttpResponse();
            response.ContentType = "text/plain";
            // WriteLine adds a line break, which the module test trims.
            response.Body.Writer.WriteLine("hello from " + context.Request.Path);
            context.Response = response;
        }
    }

    public class Reply
    {
        public String Status;
        /// <summary>
        /// Header lookups ignore case, as HTTP header names do.
        /// </summary>
        public Dictionary<String, String> Headers = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
        public String Text { get { return Encoding.UTF8.GetString(Body); } }
    }

    public class WebServerTests : IClassFixture<ServerFixture>
    {
        private ServerFixture mFixture;

        public WebServerTests(ServerFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// Sends the requests on one keep-alive connection and reads one reply for each, by its
        /// Content-Length.
        /// </summary>
        private static List<Reply> Get(int port, params String[] requests)
        {
            var replies = new List<Reply>();
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                var stream = client.GetStream();
                stream.ReadTimeout = 10000;
                foreach (var request in requests)
                {
                    // Callers pass only the request line and headers. Get adds Host and the blank
                    // line, so each request string must end with \r\n.
                    var bytes = Encoding.ASCII.GetBytes(request + "Host: 127.0.0.1\r\n\r\n");
                    stream.Write(bytes, 0, bytes.Length);
                    var reply = new Reply();
                    var head = new StringBuilder();
                    // Reading one byte at a time leaves the body and any later reply unread. A
                    // head longer than 8192 bytes fails.
                    while (head.Length < 4 || head.ToString(head.Length - 4, 4) != "\r\n\r\n")
                    {
                        var b = stream.ReadByte();
                        Assert.True(b != -1 && head.Length < 8192, "no reply head");
                        head.Append((char)b);
                    }
                    var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    reply.Status = lines[0];
                    foreach (var line in lines.Skip(1))
                        reply.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                    // Without Content-Length the body is taken as empty.
                    reply.Body = new byte[reply.Headers.ContainsKey("Content-Length") ? Int32.Parse(reply.Headers["Content-Length"]) : 0];
                    for (var n = 0; n < reply.Body.Length; )
                    {
                        // Read may return fewer bytes than asked for, so the loop continues until
                        // the body is full.
                        var read = stream.Read(reply.Body, n, reply.Body.Length - n);
                        Assert.True(read > 0, "connection closed early");
                        n += read;
                    }
                    replies.Add(reply);
                }
            }
            return replies;
        }

        private static Reply Get(int port, String request)
        {
            return Get(port, new[] { request })[0];
        }

        [Fact]
        public void ServesTextFile()
        {
            var reply = Get(mFixture.MediaPort, "GET /sub/a.txt HTTP/1.1\r\n");

            Assert.StartsWith("HTTP/1.1 200", reply.Status);
            Assert.Equal("text/plain", reply.Headers["Content-Type"]);
            var modified = File.GetLastWriteTime(Path.Combine(mFixture.Root, "sub", "a.txt"));
            // Last-Modified carries whole seconds, so the file time drops its sub-second ticks;
            // for example, 12:00:00.7 compares as 12:00:00.
            Assert.Equal(DateTime.Parse(reply.Headers["Last-Modified"]), modified.AddTicks(-(modified.Ticks % TimeSpan.TicksPerSecond)));
            // The ETag starts with the file length, 5 for "hello", followed by '-'.
            Assert.StartsWith("5-", reply.Headers["ETag"]);
            Assert.Equal("hello", reply.Text);
        }

        [Fact]
        public void ServesLargeFileInFullThenNextRequest()
        {
            // The second reply parses correctly only if all 250,000 body bytes came first.
            var replies = Get(mFixture.MediaPort, "GET /big.bin HTTP/1.1\r\n", "GET /sub/a.txt HTTP/1.1\r\n");

            Assert.StartsWith("HTTP/1.1 200", replies[0].Status);
            Assert.Equal(mFixture.Big, replies[0].Body);
            Assert.Equal("hello", replies[1].Text);
        }

        [Theory]
        [InlineData(100, 199)]
        [InlineData(1000, 150999)]
        public void RangeSendsOnlyThoseBytes(int start, int end)
        {
            // The request after it on the same connection must start right after the range.
            var replies = Get(mFixture.MediaPort, "GET /big.bin HTTP/1.1\r\nRange: bytes=" + start + "-" + end + "\r\n", "GET /sub/a.txt HTTP/1.1\r\n");

            Assert.StartsWith("HTTP/1.1 206", replies[0].Status);
            Assert.Equal(String.Format("bytes {0}-{1}/250000", start, end), replies[0].Headers["Content-Range"]);
            // The end is inclusive, so 100-199 yields 100 bytes and 1000-150999 yields 150,000.
            Assert.Equal(mFixture.Big.Skip(start).Take(end - start + 1), replies[0].Body);
            Assert.StartsWith("HTTP/1.1 200", replies[1].Status);
            Assert.Equal("hello", replies[1].Text);
        }

        [Fact]
        public void StartHeaderSendsFileFromThatByte()
        {
            // "start" is not a standard header. The reply is a 200 with the 249,000 bytes from
            // offset 1000 on.
            var reply = Get(mFixture.MediaPort, "GET /big.bin HTTP/1.1\r\nstart: 1000\r\n");

            Assert.StartsWith("HTTP/1.1 200", reply.Status);
            Assert.Equal(mFixture.Big.Skip(1000), reply.Body);
        }

        [Fact]
        public void RootRedirectsToDefaultDocument()
        {
            // The root path is answered with a 307 redirect to the index page, not the page
            // itself.
            var reply = Get(mFixture.MediaPort, "GET / HTTP/1.1\r\n");

            Assert.StartsWith("HTTP/1.1 307", reply.Status);
            Assert.Equal("/index.html", reply.Headers["Location"]);
        }

        [Fact]
        public void FolderUrlGivesListing()
        {
            // The requests are a folder with a slash, the same folder without one, and an escaped
            // '&' folder.
            var replies = Get(mFixture.MediaPort, "GET /sub/ HTTP/1.1\r\n", "GET /sub HTTP/1.1\r\n", "GET /R%26D/ HTTP/1.1\r\n");

            Assert.StartsWith("HTTP/1.1 200", replies[0].Status);
            Assert.Equal("text/html", replies[0].Headers["Content-Type"]);
            Assert.Contains("<h1 id=\"header\">Index of /sub/</h1>", replies[0].Text);
            Assert.Contains("<a class=\"icon file\" href=\"/sub/a.txt\">a.txt</a>", replies[0].Text);
            Assert.Contains("<td class=\"detailsColumn\">text/plain</td>", replies[0].Text);
            // without the trailing slash the links still point into the folder
            Assert.Contains("<a class=\"icon file\" href=\"/sub/a.txt\">a.txt</a>", replies[1].Text);
            // names are HTML text
            Assert.Contains("<h1 id=\"header\">Index of /R&amp;D/</h1>", replies[2].Text);
            // The link escapes '&' as %26, and the visible name uses &amp;.
            Assert.Contains("<a class=\"icon file\" href=\"/R%26D/x%26y.txt\">x&amp;y.txt</a>", replies[2].Text);
        }

        [Fact]
        public void ParentSegmentsStayInsideTheRoot()
        {
            // The two ".." segments from /sub would climb above the root to the sibling file. The
            // 404 shows the path is kept inside.
            var outside = "/sub/../../" + Path.GetFileName(mFixture.Root) + "-outside.txt";
            var replies = Get(mFixture.MediaPort, "GET " + outside + " HTTP/1.1\r\n", "GET /sub/../sub/a.txt HTTP/1.1\r\n");

            Assert.StartsWith("HTTP/1.1 404", replies[0].Status);
            Assert.Equal("hello", replies[1].Text);
        }

        [Fact]
        public void MissingFileGives404AndAFailedRequestClosesOnlyItsConnection()
        {
            // A missing file gives 404 and, judging by the next checks, does not stop the server.
            Assert.StartsWith("HTTP/1.1 404", Get(mFixture.MediaPort, "GET /sub/none.txt HTTP/1.1\r\n").Status);

            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, mFixture.WebPort);
                var stream = client.GetStream();
                stream.ReadTimeout = 10000;
                var bytes = Encoding.ASCII.GetBytes("GET /fail.hello HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                stream.Write(bytes, 0, bytes.Length);
                // ReadByte returning -1 means the server closed the connection without sending a
                // reply.
                Assert.Equal(-1, stream.ReadByte());
            }
            // A new connection to the same server is still served.
            Assert.Equal("hello", Get(mFixture.WebPort, "GET /sub/a.txt HTTP/1.1\r\n").Text);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ModuleRouterAnswersItsExtension(bool media)
        {
            // The requests are the module's extension, an unknown extension, a static file, and a
            // listing. Each server runs with the module added.
            var replies = Get(media ? mFixture.MediaPort : mFixture.WebPort, "GET /x.hello HTTP/1.1\r\n", "GET /x.other HTTP/1.1\r\n", "GET /sub/a.txt HTTP/1.1\r\n", "GET /sub/ HTTP/1.1\r\n");

            Assert.StartsWith("HTTP/1.1 200", replies[0].Status);
            Assert.Equal("hello from /x.hello", replies[0].Text.Trim());
            Assert.StartsWith("HTTP/1.1 404", replies[1].Status);
            Assert.Equal("hello", replies[2].Text);
            Assert.Contains("Index of /sub/", replies[3].Text);
        }

        [Fact]
        public void StartWithoutRootFailsAndRootSetAsWebServerStarts()
        {
            var server = new MediaServer();
            var error = ServerFixture.Start(server, mFixture.WebPort + 1);

            // Starting with no Root reports this exact message through the start callback.
            Assert.Equal("Please assign a value to Root path", error.Message);

            // Root is assigned through a WebServer-typed reference, and the MediaServer still
            // starts.
            WebServer web = new MediaServer();
            web.Root = mFixture.Root;
            Assert.Null(ServerFixture.Start(web, mFixture.WebPort + 2));
            web.Stop();
        }
    }
}
