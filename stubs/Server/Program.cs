// Stand-in for the game's server: console entry point. `dotnet run --project stubs/Server -- 8765` serves the
// HTTP API on http://127.0.0.1:8765/ and the socket on ws://127.0.0.1:8766/ until Ctrl+C.
using System;
using System.Threading;

namespace ServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            var server = new GameServer();
            server.Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine("Server stand-in listening on " + server.Url + " (socket ws://127.0.0.1:" + server.SocketPort + "/)");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
        }
    }
}
