using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using Xunit;

namespace De.Lantavo.Tests.Offline
{
    /// <summary>
    /// The client's offline server manager runs the offline server (ElroNex) in a second application domain whose settings
    /// file names a temporary data folder, where the offline server keeps its SQLite database.
    /// </summary>
    public class OfflineServerTests
    {
        // Mono listens on a net.pipe address through a Unix socket of this name in the temporary folder.
        private static readonly string OfflineEndpointSocket = Path.Combine(Path.GetTempPath(), "CoreFxPipe_LantavoServiceOffline\\1.0.0.0");

        [Fact]
        public void OfflineServerStartsInItsDomainWithItsDatabaseAndStops()
        {
            var dataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-offline-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDirectory);
            var configurationFile = Path.Combine(dataDirectory, "offline.config");
            File.WriteAllText(configurationFile,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"ServerDataDirectory\" value=\"" + Path.Combine(dataDirectory, "Data") + "\" />" +
                "<add key=\"NumberOfGffThreads\" value=\"1\" />" +
                "<add key=\"TraceDevice_File\" value=\"FILENAME=" + Path.Combine(dataDirectory, "trace.log") + "\" />" +
                "</appSettings></configuration>");
            var manager = new LantavoClientOfflineServerManager(configurationFile);
            try
            {
                manager.StartOfflineServer(LantavoServerType.OfflineWithPrint);
                Assert.True(manager.IsOfflineServerRunning);

                // The server starts in its domain's worker thread: it creates its database, then opens its endpoint.
                var stopwatch = Stopwatch.StartNew();
                while (!File.Exists(OfflineEndpointSocket) && stopwatch.Elapsed < TimeSpan.FromSeconds(60))
                {
                    Thread.Sleep(200);
                }
                Assert.True(File.Exists(OfflineEndpointSocket));
                Assert.True(File.Exists(Path.Combine(dataDirectory, "Data", "Database", "LantavoAccounting.sqlite")));
            }
            finally
            {
                manager.StopOfflineServer();
            }
            Assert.False(manager.IsOfflineServerRunning);
            Assert.False(File.Exists(OfflineEndpointSocket));
            Directory.Delete(dataDirectory, true);
        }
    }
}
