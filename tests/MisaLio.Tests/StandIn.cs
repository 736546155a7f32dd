using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MisaLio.Common;
using MisaLio.Server.DataSource;

namespace MisaLio.Tests
{
    /// <summary>
    /// Runs a device stand-in from stubs/ as a child process, as the README starts it.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        readonly Process _process;

        public StandIn(string name, params object[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            _process = Process.Start(info);
            _process.StandardOutput.ReadLine(); // the stand-in prints one line once it listens
        }

        public static int FreePort(SocketType socketType)
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, socketType, socketType == SocketType.Stream ? ProtocolType.Tcp : ProtocolType.Udp))
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                return ((IPEndPoint)socket.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// The next event of a data source with the status, skipping others.
        /// </summary>
        public static ItemChangedEventArgs Next(BlockingCollection<ItemChangedEventArgs> events, ItemStatusCode status)
        {
            ItemChangedEventArgs e;
            while (events.TryTake(out e, 10000))
                if (e.ItemStatus == status)
                    return e;
            throw new TimeoutException("no event with status " + status);
        }

        public void Dispose()
        {
            if (_process.HasExited)
                return;
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
