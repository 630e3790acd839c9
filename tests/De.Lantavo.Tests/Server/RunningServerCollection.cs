using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace De.Lantavo.Tests
{
    /// <summary>
    /// Tests that start the server in an application domain of its own (it listens on the service port 9888) run one
    /// after the other and apart from all other tests. Under Mono a net.tcp channel factory or service host leaves an
    /// open transaction scope (its transaction flow) as the ambient transaction of the thread that opened it; a later
    /// SQLite connection opened on that thread joins that transaction and keeps its write lock, so the next one
    /// finds the database locked. The server keeps its databases in its own data folder.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class RunningServerCollection
    {
        public const string Name = "RunningServer";

        /// <summary>
        /// Waits until no other server holds the service port (a server of an earlier test, or of another test run on
        /// this machine).
        /// </summary>
        public static void WaitForFreePort()
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed < TimeSpan.FromMinutes(3))
            {
                var listener = new TcpListener(IPAddress.Any, 9888);
                try
                {
                    listener.Start();
                    listener.Stop();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
