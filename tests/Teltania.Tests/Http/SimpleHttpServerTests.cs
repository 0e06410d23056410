/*
 * Tests SimpleHttpServer over real loopback TCP connections. StartServer registers delegates as
 * handlers in order and waits for the server to report it has started. Each test then writes raw
 * HTTP text through a Socket, parses the replies with ReadResponse and stops the server in a
 * finally block.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Teltania.Net.Http;
using Teltania.Tests.Net;
using Xunit;

namespace Teltania.Tests.Http
{
    public class SimpleHttpServerTests
    {
        /// <summary>
        /// Adapts a delegate to IHttpRequestHandler so each test can write its handlers inline.
        /// </summary>
        private class Handler : IHttpRequestHandler
        {
            public Action<IHttpRequestHandlingContext> OnProcess;

            public void Process(IHttpRequestHandlingContext context)
            {
                OnProcess(context);
            }
        }

        /// <summary>
        /// Waiting up to ten seconds for Started keeps a test from connecting before the server
        /// reports itself running; a timeout fails the test.
        /// </summary>
        private static SimpleHttpServer StartServer(int port, params Action<IHttpRequestHandlingContext>[] handlers)
        {
            SimpleHttpServer server = new SimpleHttpServer() { Address = IPAddress.Loopback, Port = port };
            foreach (Action<IHttpRequestHandlingContext> h in handlers)
                server.RequestHandlers.Add(new Handler() { OnProcess = h });
            ManualResetEventSlim started = new ManualResetEventSlim();
            server.Started += (s, e) => started.Set();
            server.Start();
            Assert.True(started.Wait(10000));
            return server;
        }

        private static Socket Connect(int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // The receive timeout makes a silent server fail the test instead of blocking it, and
            // NoDelay turns off Nagle's algorithm so each small Send goes out promptly.
            socket.ReceiveTimeout = 10000;
            socket.NoDelay = true;
            socket.Connect(new IPEndPoint(IPAddress.Loopback, port));
            return socket;
        }

        /// <summary>
        /// Reads one response: the status line, the headers and Content-Length bytes of body.
        /// </summary>
        private static string ReadResponse(Socket socket, out Dictionary<string, string> headers)
        {
            // Reads one byte at a time until the last four are CR LF CR LF, so nothing past the
            // header block, such as the next pipelined response, is consumed.
            List<byte> head = new List<byte>();
            byte[] one = new byte[1];
            while (head.Count < 4 || Encoding.ASCII.GetString(head.GetRange(head.Count - 4, 4).ToArray()) != "\r\n\r\n")
            {
                Assert.Equal(1, socket.Receive(one));
                head.Add(one[0]);
            }
            string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Header lines run from the second line to the first empty one; names match
            // case-insensitively, and each value is the trimmed text after the first colon.
            for (int i = 1; i < lines.Length && lines[i].Length > 0; i++)
                headers[lines[i].Substring(0, lines[i].IndexOf(':'))] = lines[i].Substring(lines[i].IndexOf(':') + 1).Trim();
            // A response without Content-Length makes this lookup throw; Receive may return fewer
            // bytes than requested, so the body is read in a loop.
            byte[] body = new byte[int.Parse(headers["Content-Length"])];
            for (int read = 0; read < body.Length; )
                read += socket.Receive(body, read, body.Length - read, SocketFlags.None);
            // Status line and body are joined with '|', for example 'HTTP/1.1 404 Not Found|' for
            // an empty body.
            return lines[0] + "|" + Encoding.ASCII.GetString(body);
        }

        private static void Send(Socket socket, string text)
        {
            socket.Send(Encoding.ASCII.GetBytes(text));
        }

        [Fact]
        public void Handlers_answer_in_order_on_one_keep_alive_connection_and_404_closes()
        {
            int port = TcpTests.Port(10);
            List<string> seen = new List<string>();
            SimpleHttpServer server = StartServer(port,
                c =>
                {
                    // The first handler answers only /hello; for other paths it leaves the context
                    // unchanged, and the second handler is then called.
                    seen.Add("first " + c.Request.Path);
                    if (c.Request.Path == "/hello")
                    {
                        HttpResponse r = new HttpResponse();
                        r.ContentType = "text/plain";
                        r.Body.Writer.WriteBytes(Encoding.ASCII.GetBytes("hello"));
                        c.Response = r;
                    }
                },
                c =>
                {
                    seen.Add("second " + c.Request.Path);
                    if (c.Request.Path == "/secret")
                        c.ResponseStatus = HttpResponseStatus.Unauthorized;
                });
            try
            {
                using (Socket socket = Connect(port))
                {
                    Dictionary<string, string> headers;
                    // The query string is not part of Path, since /hello?x=1 reaches the /hello
                    // branch.
                    Send(socket, "GET /hello?x=1 HTTP/1.1\r\nHost: a\r\n\r\n");
                    Assert.Equal("HTTP/1.1 200 OK|hello", ReadResponse(socket, out headers));
                    Assert.Equal("text/plain", headers["Content-Type"]);
                    Assert.Equal("TELTANIA Http Server", headers["Server"]);
                    Assert.Equal("keep-alive", headers["Connection"]);
                    Assert.InRange(DateTime.Parse(headers["Date"]).ToUniversalTime(), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));

                    // Only the status is set, so the 401 response has an empty body.
                    Send(socket, "GET /secret HTTP/1.1\r\n\r\n");
                    Assert.Equal("HTTP/1.1 401 Unauthorized|", ReadResponse(socket, out headers));

                    // No handler answers /nothing, so the server replies 404; the lowercase
                    // connection: close header makes it close the socket, so the next Receive
                    // returns 0.
                    Send(socket, "GET /nothing HTTP/1.1\r\nconnection: close\r\n\r\n");
                    Assert.Equal("HTTP/1.1 404 Not Found|", ReadResponse(socket, out headers));
                    Assert.Equal("0", headers["Content-Length"]);
                    Assert.Equal(0, socket.Receive(new byte[1]));
                }
                // /hello never reaches the second handler, so setting a Response ends the chain.
                Assert.Equal(new[] { "first /hello", "first /secret", "second /secret", "first /nothing", "second /nothing" }, seen);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void A_request_split_over_packets_is_parsed_once_whole_and_pipelined_ones_each()
        {
            int port = TcpTests.Port(11);
            BlockingCollection<IHttpRequest> requests = new BlockingCollection<IHttpRequest>();
            SimpleHttpServer server = StartServer(port, c =>
            {
                requests.Add(c.Request);
                c.ResponseStatus = HttpResponseStatus.OK;
            });
            try
            {
                using (Socket socket = Connect(port))
                {
                    Dictionary<string, string> headers;
                    // The request is cut inside the request line, a header name, the blank line
                    // and the body, with pauses so each part can arrive on its own; exactly one
                    // whole request must result.
                    foreach (string part in new[] { "POST /up HT", "TP/1.1\r\nContent-Le", "ngth: 6\r\n\r", "\nabc", "def" })
                    {
                        Send(socket, part);
                        Thread.Sleep(50);
                    }
                    Assert.Equal("HTTP/1.1 200 OK|", ReadResponse(socket, out headers));
                    IHttpRequest request = requests.Take();
                    Assert.Equal("POST", request.Method);
                    Assert.Equal("/up", request.Path);
                    Assert.Equal("abcdef", Encoding.ASCII.GetString(request.Body));
                    Assert.Empty(requests);

                    // Two requests in one Send must each get an answer; the second is HTTP/1.0
                    // with no Connection header, and its response says Connection: close.
                    Send(socket, "GET /a HTTP/1.1\r\n\r\nGET /b HTTP/1.0\r\n\r\n");
                    Assert.Equal("HTTP/1.1 200 OK|", ReadResponse(socket, out headers));
                    Assert.Equal("HTTP/1.1 200 OK|", ReadResponse(socket, out headers));
                    Assert.Equal("close", headers["Connection"]);
                    Assert.Equal("/a", requests.Take().Path);
                    Assert.Equal("/b", requests.Take().Path);
                }
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
