// Stand-in for the game's servers as a program: `GameServer 127.0.0.1:5055` (master; the game endpoint takes the next port).
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IPEndPoint master;
            if (args.Length < 1 || !IPEndPoint.TryParse(args[0], out master) || !IPAddress.IsLoopback(master.Address))
            {
                Console.WriteLine("Usage: GameServer <loopback address:port> [data file]");
                return 1;
            }
            var data = DataFile.Load(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "StaticData.json"));
            using (var server = new Server(data.StaticData) { NewUser = data.NewUser })
            {
                server.Start(master, new IPEndPoint(master.Address, master.Port == 0 ? 0 : master.Port + 1));
                Console.WriteLine("Master on " + server.MasterAddress + ", game endpoint on " + server.GameAddress);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
