/*
 * A loopback TCP relay between the device and the server. The constructor binds a listener on a
 * free port and starts a background thread that accepts each device connection. For each one it
 * opens a matching connection to the server endpoint, records both in _open, and starts two Pipe
 * threads that copy bytes one way each. Cut closes every recorded connection at once, and Dispose
 * stops the listener before cutting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The network between the device and the server: connections to Address on loopback go on to the server; Cut drops the
    /// open ones, as a lost connection does.
    /// </summary>
    public sealed class Network : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> _open = new List<TcpClient>();

        public Network(string server)
        {
            var target = IPEndPoint.Parse(server);
            _listener.Start();
            // Port 0 lets the system pick a free port, which is only known after Start, so Address
            // is built here.
            Address = "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var device = _listener.AcceptTcpClient();
                        var remote = new TcpClient();
                        remote.Connect(target);
                        // Locked because Cut clears this list from another thread.
                        lock (_open)
                            _open.AddRange(new[] { device, remote });
                        Pipe(device, remote);
                        Pipe(remote, device);
                    }
                }
                catch (SocketException)
                {
                    // stopped
                }
            }) { IsBackground = true }.Start();
        }

        public string Address { get; }

        public void Cut()
        {
            lock (_open)
            {
                foreach (var connection in _open)
                    connection.Close();
                _open.Clear();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
            // Runs after the listener stops, so no new pair is added while the open ones are
            // closed.
            Cut();
        }

        private static void Pipe(TcpClient from, TcpClient to)
        {
            new Thread(() =>
            {
                try
                {
                    from.GetStream().CopyTo(to.GetStream());
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
                // Closing both ends makes the opposite Pipe thread's blocked copy fail, so that
                // thread closes and exits too.
                from.Close();
                to.Close();
            }) { IsBackground = true }.Start();
        }
    }
}
