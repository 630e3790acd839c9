using System;
using System.IO;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Server;
using De.MidaNor;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The mailbox manager of an online server: a path test of a taken name answers the next free name of the naming
    /// schema, the system mailboxes stay the same over a restart, and a failing operation of a mailbox does not stop
    /// the operations queued after it (a mailbox taking a file: MailboxServiceTests).
    /// </summary>
    public class MailboxManagerTests
    {
        [Fact]
        public void PathTestOfATakenNameAnswersTheNextFreeNameOfTheNamingSchema()
        {
            using (var context = new MailboxServerContext())
            using (var manager = new MidaNorManager(context.SessionManager, context.SettingManager, context.FileTransferManager, context.CallbackManager))
            {
                manager.Initialize();
                var mailbox = manager.CreateMailbox(manager.AvailableMailboxModules.Single(x => x.MailboxTypeId == 1));
                var folder = Path.GetDirectoryName(manager.FileUploadPreparations(string.Empty, "scan", "pdf", mailbox.Id, false).FinalFullFilePath);
                File.WriteAllText(Path.Combine(folder, "scan.pdf"), string.Empty);
                File.WriteAllText(Path.Combine(folder, "scan001.pdf"), string.Empty);

                var request = new MidaNorRequest(MidaNorRequestType.TestPath, null, null)
                {
                    TestPathObject = new MidaNorTestPathObject { MailboxId = mailbox.Id, FileDestinationFolder = string.Empty, FileName = "scan", NamingSchema = "scan###", OutputFileTypeExtension = "pdf" }
                };
                manager.MailboxRequest(request, Guid.NewGuid());
                MidaNorResponse response = null;
                for (var i = 0; i < 200 && response == null; i++)
                {
                    Thread.Sleep(100);
                    response = context.Callbacks.Where(x => x.MethodName == "ServiceCallbackHandleMailboxResponseMailboxObjects" && (Guid)x.InArgs[0] == request.RequestId)
                        .Select(x => (MidaNorResponse)x.InArgs[1]).FirstOrDefault();
                }

                Assert.NotNull(response);
                Assert.True(response.Succeeded);
                Assert.Equal("scan002", response.FileName);
                Assert.Equal(2, response.Counter);
            }
        }

        [Fact]
        public void SystemMailboxesOfAnOnlineServerAreTheSameAfterARestart()
        {
            using (var context = new MailboxServerContext())
            {
                for (var start = 0; start < 2; start++)
                {
                    using (var manager = new MidaNorManager(context.SessionManager, context.SettingManager, context.FileTransferManager, context.CallbackManager))
                    {
                        manager.Initialize();
                        Assert.Equal(new[] { "1 Service", "2 Sample Images", "3 Photo Sample Images", "4 Scans" },
                            manager.Presets.Select(x => x.Id + " " + x.DisplayName).OrderBy(x => x).ToArray());
                    }
                }

                Assert.Equal(4, Directory.GetDirectories(context.ServerSetting.MailboxDirectory).Length);
            }
        }

        [Fact]
        public void OperationQueuedAfterAFailingOperationOfTheMailboxStillRuns()
        {
            var module = MailboxServerContext.Answer<ILantavoServerMailboxModule>(call =>
            {
                if (call.MethodName == "GetRoot")
                {
                    throw new IOException("The mailbox cannot be reached.");
                }

                return null;
            });
            using (var wrapper = new MidaNorModuleWrapper(module, (clientId, request, url) => { }, (mailbox, overwrite) => { }, 1000))
            {
                var root = wrapper.GetRootAsync(Guid.Empty);
                var emptied = wrapper.EmptyMailboxAsync();

                Assert.True(emptied.Wait(5000));
                Assert.True(root.IsFaulted);
            }
        }
}
}
