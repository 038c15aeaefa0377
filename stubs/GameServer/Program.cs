// Stand-in for the game's servers as a program: `GameServer 127.0.0.1:5055` (master; the game endpoint takes the next port).
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = Start(args);
            if (server == null)
            {
                Console.WriteLine("Usage: GameServer <loopback address:port> [data file] [--admin <user id>]... [--ban <user id>[=<until, UTC>]]..."
                    + " [--client-version <version>] [--cheat-code <code>]");
                return 1;
            }
            using (server)
            {
                Console.WriteLine("Master on " + server.MasterAddress + ", game endpoint on " + server.GameAddress);
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }

        /// <summary>
        /// Starts the server that the arguments describe (null when they describe none): its address, the data file and the
        /// options naming admins, banned users, the client version it requires and the code of the cheats.
        /// </summary>
        public static Server Start(string[] args)
        {
            IPEndPoint master;
            if (args.Length < 1 || !IPEndPoint.TryParse(args[0], out master) || !IPAddress.IsLoopback(master.Address))
                return null;
            var file = args.Length > 1 && !args[1].StartsWith("--");
            var data = DataFile.Load(file ? args[1] : Path.Combine(AppContext.BaseDirectory, "StaticData.json"));
            var server = new Server(data.StaticData) { NewUser = data.NewUser };
            for (var i = file ? 2 : 1; i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                var ban = value?.Split('=', 2);
                if (args[i] == "--admin" && value != null)
                    server.AdminUsers.Add(int.Parse(value));
                else if (args[i] == "--ban" && value != null)
                    server.BannedUsers[int.Parse(ban[0])] = ban.Length > 1 ? DateTime.Parse(ban[1], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal) : (DateTime?)null;
                else if (args[i] == "--client-version" && value != null)
                    server.RequiredClientVersion = value;
                else if (args[i] == "--cheat-code" && value != null)
                    server.CheatCode = value;
                else
                    return null;
            }
            server.Start(master, new IPEndPoint(master.Address, master.Port == 0 ? 0 : master.Port + 1));
            return server;
        }
    }
}
