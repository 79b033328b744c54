// Stand-in game server for local runs and tests (not the real server): the console entry point.
using System;
using System.IO;
using System.Threading;

namespace GameServerStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port, payPort = 0;
            if (args.Length < 1 || !int.TryParse(args[0], out port) || (args.Length > 1 && !int.TryParse(args[1], out payPort)))
            {
                Console.Error.WriteLine("usage: GameServerStub PORT [PAYPORT [ACCOUNTS_FILE]]");
                return 2;
            }
            string store = Path.GetFullPath(args.Length > 2 ? args[2] : Path.Combine(".data", "server-" + port + ".json"));
            Directory.CreateDirectory(Path.GetDirectoryName(store));
            var server = new StandInServer();
            server.Start(port, payPort, store);
            Console.WriteLine("stand-in game server on port {0}, payment stand-in on {1}, accounts in {2}", port, payPort > 0 ? "http://127.0.0.1:" + payPort + "/" : "none", store);
            var quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
            quit.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
