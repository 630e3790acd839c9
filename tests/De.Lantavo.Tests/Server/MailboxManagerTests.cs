using System;
using System.IO;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The mailbox manager of an online server loads the folder mailbox plug-in, keeps its mailboxes in
    /// mailboxes.xml, and puts files into a new mailbox's folder and lists them to the client.
    /// </summary>
    public class MailboxManagerTests
    {
        [Fact]
        public void NewMailboxTakesUploadedFileIntoItsFolderAndListsIt()
        {
            using (var context = new MailboxServerContext())
            using (var manager = new MidaNorManager(context.SessionManager, context.SettingManager, context.FileTransferManager, context.CallbackManager))
            {
                manager.Initialize();
                var folderType = manager.AvailableMailboxModules.Single(x => x.MailboxTypeId == 1);
                Assert.Contains(manager.Presets, x => x.DisplayName == "Scans" && x.MailboxTypeId == 1);

                var mailbox = manager.CreateMailbox(folderType);
                Assert.True(File.Exists(Path.Combine(context.DataDirectory, "user_mailboxes.xml")));
                var uploaded = new ManualResetEventSlim();
                var successful = false;
                manager.UploadFinished += (s, e) => { successful = e.Successful; uploaded.Set(); };

                var helper = manager.FileUploadPreparations(string.Empty, "report", "txt", mailbox.Id, true);
                File.WriteAllText(helper.TemporaryFullFilePath, "content");
                manager.MailboxRequest(new MidaNorRequest(MidaNorRequestType.Upload,
                    new LantavoFileInfoBasic(helper.TemporaryFullFilePath),
                    new LantavoFileInfoBasic(helper.FinalMailboxId, helper.FinalFullFilePath)), Guid.NewGuid());

                Assert.True(uploaded.Wait(TimeSpan.FromSeconds(60)));
                Assert.True(successful);
                Assert.Equal("content", File.ReadAllText(helper.FinalFullFilePath));
                Assert.StartsWith(context.ServerSetting.MailboxDirectory, helper.FinalFullFilePath);

                var root = new LantavoFileInfoBasic(mailbox.Id, string.Empty);
                var request = new MidaNorRequest(MidaNorRequestType.GetChildren, root, null);
                manager.MailboxRequest(request, Guid.NewGuid());
                MidaNorResponse response = null;
                for (var i = 0; i < 200 && response == null; i++)
                {
                    Thread.Sleep(100);
                    response = context.Callbacks.Where(x => x.MethodName == "ServiceCallbackHandleMailboxResponseMailboxObjects" && (Guid)x.InArgs[0] == request.RequestId)
                        .Select(x => (MidaNorResponse)x.InArgs[1]).FirstOrDefault();
                }

                Assert.NotNull(response);
                Assert.Equal("report.txt", Assert.Single(response.MailboxObjects).DisplayName);
            }
        }
    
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
}
}
