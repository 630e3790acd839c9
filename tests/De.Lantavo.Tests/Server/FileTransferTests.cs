using System;
using System.IO;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.FileSystem;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// A file goes from one file transfer assistant (sender) to another (receiver) through the receiver calls.
    /// </summary>
    public class FileTransferTests
    {
        [Fact]
        public void AnnouncedFileIsUploadedInPackagesAndSavedAtTheTarget()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lantavo-transfer-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var sourceFile = Path.Combine(folder, "source.bin");
                var content = Enumerable.Range(0, 10000).Select(x => (byte)(x * 7)).ToArray();
                File.WriteAllBytes(sourceFile, content);
                var targetFile = Path.Combine(folder, "received", "target.bin");

                LantavoFileTransferAssistant sender = null;
                var receiver = new LantavoFileTransferAssistant(new LantavoFileReceiverProxy((r, i, c, k, f, o) => { }, (r, i, c) => { }, (r, i, c) => { }, (r, i, c) => { }, (r, i, c, p) => { }), new LantavoFileSystemFactory(), 1000);
                var saved = new ManualResetEventSlim();
                var result = false;
                sender = new LantavoFileTransferAssistant(new LantavoFileReceiverProxy(
                    (receiverId, interactionId, customId, category, fileInfo, option) =>
                    {
                        receiver.HandleInitiateSaveFile(interactionId, customId, targetFile, fileInfo.Size, ok => { result = ok; saved.Set(); });
                        ThreadPool.QueueUserWorkItem(x => sender.HandleProcessFileInteractionReply(interactionId, true));
                    },
                    (receiverId, interactionId, customId) => receiver.HandleBeginSaveFile(interactionId),
                    (receiverId, interactionId, customId) => receiver.HandleEndSaveFile(interactionId),
                    (receiverId, interactionId, customId) => receiver.HandleCancelSaveFile(interactionId),
                    (receiverId, interactionId, customId, package) => receiver.HandleSaveFilePackage(interactionId, package)), new LantavoFileSystemFactory(), 1000);

                sender.InitiateFileInteraction(Guid.NewGuid(), null, LantavoInteractionCategory.FileForAdd, new LantavoFileInfo(sourceFile), null, null);

                Assert.True(saved.Wait(TimeSpan.FromSeconds(60)));
                Assert.True(result);
                Assert.Equal(content, File.ReadAllBytes(targetFile));
                Assert.False(sender.HandleProcessFileInteractionReply(Guid.NewGuid(), true));
                sender.Dispose();
                receiver.Dispose();
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
