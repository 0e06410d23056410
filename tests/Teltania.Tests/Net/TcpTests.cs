using System;
using System.Collections.Concurrent;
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
            string s = Environment.GetEnvironmentVariable("TELTANIA_TEST_PORT");
            return (string.IsNullOrEmpty(s) ? 47810 : int.Parse(s)) + offset;
        }

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private class TextDecoder : IMessageTransformer
        {
            public object Transform(IChannel channel, object message)
            {
                IBinaryBufferMessage m = (IBinaryBufferMessage)message;
                return Encoding.UTF8.GetString(m.Buffer, m.Offset, m.Count);
            }
        }

        private class TextEncoder : IMessageTransformer
        {
            public object Transform(IChannel channel, object message)
            {
                Message m = new Message();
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
                Listener.Settings = new SocketServerSettings() { ListenOnEndpoint = new IPEndPoint(IPAddress.Loopback, port) };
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
                channel.Send("echo:" + message);
            }
        }

        private class EchoClient : SimpleCommunicatorBase
        {
            public readonly TcpConnector Connector = new TcpConnector();
            public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
            public readonly ManualResetEventSlim Connected = new ManualResetEventSlim();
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
                Connected.Set();
            }

            protected override void OnMessageReceived(IChannel channel, object message)
            {
                Received.Add((string)message);
            }
        }

        [Fact]
        public void Server_echoes_two_clients_through_the_transformer_stacks_and_reports_connections()
        {
            EchoServer server = new EchoServer(Port(0), true);
            int connected = 0, disconnected = 0;
            CountdownEvent gone = new CountdownEvent(2);
            server.ClientConnected += (s, ch) => Interlocked.Increment(ref connected);
            server.ClientDisconnected += (s, ch) => { Interlocked.Increment(ref disconnected); gone.Signal(); };
            ManualResetEventSlim started = new ManualResetEventSlim();
            server.Started += (s, e) => started.Set();
            server.Start();
            Assert.True(started.Wait(Timeout));
            Assert.True(server.IsListening);

            EchoClient[] clients = { new EchoClient(Port(0)), new EchoClient(Port(0)) };
            foreach (EchoClient c in clients)
            {
                ((IConnector)c.Connector).Connect();
                Assert.True(c.Connected.Wait(Timeout));
            }
            for (int i = 0; i < 5; i++)
            {
                foreach (EchoClient c in clients)
                {
                    string text = c.GetHashCode() + "-" + i;
                    c.Channel.Send(text);
                    string reply;
                    Assert.True(c.Received.TryTake(out reply, Timeout));
                    Assert.Equal("echo:" + text, reply);
                }
            }
            Assert.Equal(2, connected);

            foreach (EchoClient c in clients)
                c.Channel.Close();
            Assert.True(gone.Wait(Timeout));
            Assert.Equal(2, disconnected);

            ManualResetEventSlim stopped = new ManualResetEventSlim();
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
            server.Start();
            Assert.Equal(NetExceptionMessages.IncomingTransformerHasNoElement, failure.Message);

            server.IncomingTransformers.Push(new TextDecoder());
            server.Start();
            Assert.Equal(NetExceptionMessages.OutgoingTransformerHasNoElement, failure.Message);
            Assert.False(server.IsListening);
        }

        [Fact]
        public void StopListening_and_Connect_take_a_null_callback()
        {
            EchoServer server = new EchoServer(Port(2), true);
            ((IListener)server.Listener).StartListening(null);
            EchoClient client = new EchoClient(Port(2));
            ((IConnector)client.Connector).Connect(null);
            Assert.True(client.Connected.Wait(Timeout));

            ((IListener)server.Listener).StopListening(null);
            Assert.False(server.IsListening);
            client.Channel.Close();
        }
    }
}
