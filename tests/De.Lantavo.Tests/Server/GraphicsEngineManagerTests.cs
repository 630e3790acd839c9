using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// A client that downloads the graphics engine is offered the package of the engine files that GraphicsEngineFiles.xml
    /// lists beside the server; packages of other versions are removed at the start.
    /// </summary>
    public class GraphicsEngineManagerTests
    {
        [Fact]
        public void ClientIsOfferedThePackageOfTheListedEngineFilesAndOldPackagesAreRemoved()
        {
            var dataDirectory = Path.Combine(Path.GetTempPath(), "lantavo-engine-package-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDirectory);
            try
            {
                var oldPackage = Path.Combine(dataDirectory, "GraphicsEngine0_9_0_0.zip");
                File.WriteAllText(oldPackage, string.Empty);
                var interactions = new ConcurrentQueue<IMethodCallMessage>();
                var fileTransferManager = MailboxServerContext.Answer<ILantavoFileTransferManager>(call =>
                {
                    interactions.Enqueue(call);
                    return Guid.NewGuid();
                });
                var manager = new LantavoGraphicsEngineManager(fileTransferManager,
                    MailboxServerContext.Answer<ILantavoSettingManager>(call => call.MethodName == "get_ServerDataDirectory" ? dataDirectory : null));
                manager.Initialize();
                Assert.False(File.Exists(oldPackage));

                var clientId = Guid.NewGuid();
                manager.InitiateGraphicsEngineUpload(clientId, null);

                var offer = interactions.Single(x => x.MethodName == nameof(ILantavoFileTransferManager.InitiateFileInteraction));
                Assert.Equal(clientId, (Guid)offer.InArgs[0]);
                Assert.Equal(LantavoInteractionCategory.GraphicsEngine, (LantavoInteractionCategory)offer.InArgs[2]);
                var package = ((ILantavoFileInfoBasic)offer.InArgs[3]).FullPath;
                Assert.Equal("GraphicsEngine" + manager.RetrieveGraphicsEngineVersion().Replace(".", "_") + ".zip", Path.GetFileName(package));
                using (var zip = ZipFile.OpenRead(package))
                {
                    Assert.Equal(new[] { "GFF_DLL.dll", "GraphicsEngineFiles.xml" }, zip.Entries.Select(x => x.FullName).OrderBy(x => x, StringComparer.Ordinal));
                }
            }
            finally
            {
                Directory.Delete(dataDirectory, true);
            }
        }
    }
}
