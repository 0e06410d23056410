/*
 * Console entry point: with exactly two arguments it configures a MediaServer from the folder and
 * port, starts it, and blocks until the start callback sets the event. A reported error prints its
 * message and returns 1; otherwise it prints the address and sleeps the main thread forever.
 */
using System;
using System.Threading;

namespace Teltania.Web.Media
{
    /// <summary>
    /// The program's start: Teltania.Web.Media.exe &lt;folder&gt; &lt;port&gt; serves the folder until the
    /// process is stopped.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Teltania.Web.Media.exe <folder> <port>");
                return 1;
            }

            var server = new MediaServer();
            server.Root = args[0];
            // A non-numeric port throws here, before the server starts.
            server.Port = Int32.Parse(args[1]);

            Exception error = null;
            var done = new ManualResetEvent(false);
            server.Start((sender, e) => { error = e; done.Set(); });
            done.WaitOne();
            if (error != null)
            {
                Console.Error.WriteLine(error.Message);
                return 1;
            }

            Console.WriteLine("Serving {0} on http://{1}:{2}/", args[0], server.Address, server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
