/*
 * Loopback tests of the TCP server and client base classes. EchoServer and EchoClient each hand
 * their listener or connector a back-reference as host. Their transformer stacks decode incoming
 * byte buffers to UTF-8 strings and encode outgoing strings into Messages. The server replies with
 * "echo:" plus the text, and the client queues replies so the test thread can wait on them with a
 * timeout. Each test takes its own port offset, and the other tests cover a failed start, null
 * callbacks, a blocking SendAndWait, and how StackTransformer treats null collection elements.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Teltania.Net;
using Teltania.Net.Sockets;
using Teltania.Net.Sockets.Tcp;
using Teltania.Protocol;
using Xunit;

namespace Teltania.Tests.Net
{
    public class TcpTests
    {
        /// <summary>
        /// Tests listen on 127.0.0.1 from TELTANIA_TEST_PORT (default 47810) upward.
        /// </summary>
        internal static int Port(int offset)
        {
            // int.Parse throws if the variable is set to something other than a number.
            string s = Environment.GetEnvironmentVariable("TELTANIA_TEST_PORT");
            // For example, with the variable unset, Port(3) is 47813.
            return (string.IsNullOrEmpty(s) ? 47810 : int.Parse(s)) + offset;
        }

        /// <summary>
        /// Every wait is bounded by this, so a lost message fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private class TextDecoder : IMessageTransformer
        {
            public object Transform(IChannel channel, object message)
            {
                // The cast throws if anything but a binary buffer message arrives. Only Count
                // bytes from Offset are decoded, because the buffer can be larger.
                IBinaryBufferMessage m = (IBinaryBufferMessage)message;
                return Encoding.UTF8.GetString(m.Buffer, m.Offset, m.Count);
            }
        }

        private class TextEncoder : IMessageTransformer
        {
            public object Transform(IChannel channel, object message)
            {
                Message m = new Message();
                // This casts to string, so only strings may be sent through a channel using this
                // encoder.
                m.Writer.WriteBytes(Encoding.UTF8.GetBytes((string)message));
                return m;
            }
        }

        private class EchoServer : SimpleServerBase
        {
            public readonly TcpListener Listener = new TcpListener();

            public EchoServer(int port, bool withTransformers)
            {
                ((IListener)Listener).Host = this;
                // Binding to the loopback address keeps the server off external interfaces.
                Listener.Settings = new SocketServerSettings() { ListenOnEndpoint = new IPEndPoint(IPAddress.Loopback, port) };
                // A server built without transformers cannot start, which
                // Start_with_an_empty_transformer_stack_raises_StartFailed relies on.
                if (withTransformers)
                {
                    IncomingTransformers.Push(new TextDecoder());
                    OutgoingTransformers.Push(new TextEncoder());
                }
            }

            protected override IListener OnGetListener()
            {
                return Listener;
            }

            protected override void OnMessageReceived(IChannel channel, object message)
            {
                // The incoming message is already a decoded string, and the reply string goes out
                // through the encoder.
                channel.Send("echo:" + message);
            }
        }

        private class EchoClient : SimpleCommunicatorBase
        {
            public readonly TcpConnector Connector = new TcpConnector();
            public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
            public readonly ManualResetEventSlim Connected = new ManualResetEventSlim();
            /// <summary>
            /// This is null until OnChannelConnected runs, so callers wait on Connected before
            /// using it.
            /// </summary>
            public IChannel Channel;

            public EchoClient(int port)
            {
                ((IConnector)Connector).Host = this;
                Connector.ConnectToEndpoint = new IPEndPoint(IPAddress.Loopback, port);
                IncomingTransformers.Push(new TextDecoder());
                OutgoingTransformers.Push(new TextEncoder());
            }

            protected override void OnChannelConnected(IChannel channel)
            {
                Channel = channel;
                // Connected is set only after Channel is assigned, so a thread released by the
                // wait sees the channel.
                Connected.Set();
            }

            protected override void OnMessageReceived(IChannel channel, object message)
            {
                // This runs on a network thread, and the test takes the reply with TryTake.
                Received.Add((string)message);
            }
        }

        [Fact]
        public void Server_echoes_two_clients_through_the_transformer_stacks_and_reports_connections()
        {
            EchoServer server = new EchoServer(Port(0), true);
            int connected = 0, disconnected = 0;
            // The count is one per client. Each ClientDisconnected signals it, and the test waits
            // until both have.
            CountdownEvent gone = new CountdownEvent(2);
            server.ClientConnected += (s, ch) => Interlocked.Increment(ref connected);
            server.ClientDisconnected += (s, ch) => { Interlocked.Increment(ref disconnected); gone.Signal(); };
            ManualResetEventSlim started = new ManualResetEventSlim();
            // The handler is attached before Start so the Started event cannot be missed.
            server.Started += (s, e) => started.Set();
            server.Start();
            Assert.True(started.Wait(Timeout));
            Assert.True(server.IsListening);

            EchoClient[] clients = { new EchoClient(Port(0)), new EchoClient(Port(0)) };
            foreach (EchoClient c in clients)
            {
                ((IConnector)c.Connector).Connect();
                // Each client must be connected before its Channel is used below.
                Assert.True(c.Connected.Wait(Timeout));
            }
            for (int i = 0; i < 5; i++)
            {
                foreach (EchoClient c in clients)
                {
                    // The text is tagged with the client and the round.
                    string text = c.GetHashCode() + "-" + i;
                    c.Channel.Send(text);
                    string reply;
                    // Each send waits for its reply before the next, so replies cannot interleave.
                    Assert.True(c.Received.TryTake(out reply, Timeout));
                    Assert.Equal("echo:" + text, reply);
                }
            }
            Assert.Equal(2, connected);

            foreach (EchoClient c in clients)
                c.Channel.Close();
            // Disconnect events arrive on other threads, so the count is read only after the
            // countdown completes.
            Assert.True(gone.Wait(Timeout));
            Assert.Equal(2, disconnected);

            ManualResetEventSlim stopped = new ManualResetEventSlim();
            // Stop reports completion through the callback rather than blocking.
            server.Stop((s, e) => stopped.Set());
            Assert.True(stopped.Wait(Timeout));
            Assert.False(server.IsListening);
        }

        [Fact]
        public void Start_with_an_empty_transformer_stack_raises_StartFailed()
        {
            EchoServer server = new EchoServer(Port(1), false);
            Exception failure = null;
            server.StartFailed += (s, e) => failure = e;
            // The assertion follows Start with no wait, so the failure is reported through
            // StartFailed before Start returns.
            server.Start();
            Assert.Equal(NetExceptionMessages.IncomingTransformerHasNoElement, failure.Message);

            // With only the incoming stack filled, the failure moves to the outgoing check, which
            // shows the incoming stack is checked first.
            server.IncomingTransformers.Push(new TextDecoder());
            server.Start();
            Assert.Equal(NetExceptionMessages.OutgoingTransformerHasNoElement, failure.Message);
            Assert.False(server.IsListening);
        }

        [Fact]
        public void StopListening_and_Connect_take_a_null_callback()
        {
            // The listener is driven directly here, without calling server.Start.
            EchoServer server = new EchoServer(Port(2), true);
            ((IListener)server.Listener).StartListening(null);
            EchoClient client = new EchoClient(Port(2));
            ((IConnector)client.Connector).Connect(null);
            Assert.True(client.Connected.Wait(Timeout));

            ((IListener)server.Listener).StopListening(null);
            // StopListening with a null callback still stops the listener.
            Assert.False(server.IsListening);
            client.Channel.Close();
        }

        [Fact]
        public void Connector_SendAndWait_returns_once_the_message_is_sent()
        {
            // A plain socket listener acts as the peer and reads raw bytes with no transformers.
            System.Net.Sockets.TcpListener peer = new System.Net.Sockets.TcpListener(IPAddress.Loopback, Port(3));
            peer.Start();
            EchoClient client = new EchoClient(Port(3));
            ((IConnector)client.Connector).Connect();
            Assert.True(client.Connected.Wait(Timeout));
            System.Net.Sockets.Socket accepted = peer.AcceptSocket();
            // A ten-second receive timeout makes a stalled read fail.
            accepted.ReceiveTimeout = 10000;

            // More bytes than the socket buffers hold, so the send ends only while the peer reads.
            int total = 32 << 20;
            // 32 << 20 is 33,554,432 bytes, all zero, and only their count is checked.
            Message big = new Message();
            big.Writer.WriteBytes(new byte[total]);
            ManualResetEventSlim returned = new ManualResetEventSlim();
            // SendAndWait blocks until the data is sent, so it runs on its own thread and sets
            // returned when it returns.
            new Thread(() => { ((ITransmitter)client.Connector).SendAndWait(null, client.Channel, big); returned.Set(); }).Start();
            // Nothing has been read yet, so the send must still be blocked after 500 ms.
            Assert.False(returned.Wait(500));
            byte[] buffer = new byte[65536];
            int read = 0, n;
            // Reading stops once every byte has arrived, or if the peer side sees a close (Receive
            // returns 0).
            while (read < total && (n = accepted.Receive(buffer)) > 0)
                read += n;
            Assert.Equal(total, read);
            Assert.True(returned.Wait(Timeout));

            client.Channel.Close();
            accepted.Close();
            peer.Stop();
        }

        /// <summary>
        /// Step wraps a lambda as a transformer so a stack can be built inline.
        /// </summary>
        private class Step : IMessageTransformer
        {
            private readonly Func<object, object> mStep;

            public Step(Func<object, object> step)
            {
                mStep = step;
            }

            public object Transform(IChannel channel, object message)
            {
                return mStep(message);
            }
        }

        [Fact]
        public void A_null_element_of_a_collection_is_dropped_before_the_next_transformer()
        {
            // A batch split into frames; an empty one stands for an incomplete frame.
            StackTransformer stack = new StackTransformer();
            // The first step splits on '|'. "a||b" becomes the list "a", "", "b".
            stack.Push(new Step(m => { Teltania.Collections.List frames = new Teltania.Collections.List(); foreach (string f in ((string)m).Split('|')) frames.Add(f); return frames; }));
            // An empty frame becomes null.
            stack.Push(new Step(m => (string)m == "" ? null : m));
            stack.Push(new Step(m => ((string)m).ToUpperInvariant()));
            // Only A and B come out. The null element never reached the upper-casing step, which
            // would have failed on it.
            Assert.Equal(new object[] { "A", "B" }, ((Teltania.Collections.ICollection)stack.Transform(null, "a||b")).Cast<object>());
        }
    }
}
