using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using De.DorraRo.Model;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.RichClient;
using Ninject;
using Xunit;

namespace De.Lantavo.Tests.Offline
{
    /// <summary>
    /// The client's offline server manager runs the offline server (ElroNex) in a second application domain whose settings
    /// file names a temporary data folder, where the offline server keeps its SQLite database and its trace; the client
    /// starts it when it works offline.
    /// It runs alone and last (<see cref="OfflineServerLastOrderer"/>): stopping the offline server unloads its domain.
    /// </summary>
    [Collection(nameof(OfflineServerTests))]
    public class OfflineServerTests
    {
        [CollectionDefinition(nameof(OfflineServerTests), DisableParallelization = true)]
        public sealed class Alone
        {
        }

        [Fact]
        public void OfflineServerStartsInItsDomainWithItsDatabaseAndStops()
        {
            var dataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-offline-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDirectory);
            var configurationFile = Path.Combine(dataDirectory, "offline.config");
            var traceFile = Path.Combine(dataDirectory, "trace.log");
            File.WriteAllText(configurationFile,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration><appSettings>" +
                "<add key=\"ServerDataDirectory\" value=\"" + Path.Combine(dataDirectory, "Data") + "\" />" +
                "<add key=\"TraceDevice_File\" value=\"FILENAME=" + traceFile + "\" />" +
                "<add key=\"DirectFlush\" value=\"True\" />" +
                "</appSettings></configuration>");
            var manager = new LantavoClientOfflineServerManager(configurationFile);
            var setting = LantavoClientSetting.CreateFromDefault<LantavoImageProClientSetting>(new LantavoImageProClientSetting().GetExternalInitializationData());
            var kernel = new StandardKernel(new LantavoClientNinjectModule(true), new LantavoRichClientNinjectModule(setting));
            kernel.Rebind<ILantavoClientOfflineServerManager>().ToConstant(manager);
            try
            {
                // The client, built as its program's start builds it, logs on online (no server answers; under Mono the channel
                // connects as it is made, so the log-on throws), then works offline: its channel goes over to the offline
                // server, which its manager starts.
                Record.Exception(() => kernel.Get<ILantavoConnectionController>().LogOn());
                setting.SetConnectionSettingWorkingOffline(setting.ActiveConnectionSetting.DisplayName, true);
                Assert.Equal(LantavoServerType.Offline, kernel.Get<ILantavoCommunicationContext>().ServerType);
                Assert.True(manager.IsOfflineServerRunning);

                // The server starts in its domain's worker thread: it creates its database, then opens its endpoint
                // (under Mono net.pipe listens, though no duplex client can use it).
                var stopwatch = Stopwatch.StartNew();
                while (!TraceContains(traceFile, "StartServiceHostManager: create OK.") && stopwatch.Elapsed < TimeSpan.FromSeconds(60))
                {
                    Thread.Sleep(200);
                }
                Assert.True(TraceContains(traceFile, "StartServiceHostManager: create OK."));
                Assert.True(File.Exists(Path.Combine(dataDirectory, "Data", "Database", "LantavoAccounting.sqlite")));
            }
            finally
            {
                kernel.Dispose();
                manager.StopOfflineServer();
            }
            Assert.False(manager.IsOfflineServerRunning);
            Assert.True(TraceContains(traceFile, "StopServiceHostManager: dispose OK."));
            Directory.Delete(dataDirectory, true);
        }

        private static bool TraceContains(string traceFile, string text)
        {
            if (!File.Exists(traceFile))
            {
                return false;
            }
            using (var reader = new StreamReader(new FileStream(traceFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                return reader.ReadToEnd().Contains(text);
            }
        }
    }
}
