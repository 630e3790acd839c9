using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The system log archive (the files SystemLogFolders.xml names in the server data directory) is uploaded
    /// into a mailbox of the mailbox manager, and the client is told that the upload succeeded.
    /// </summary>
    public class LogFileManagerTests
    {
        [Fact]
        public void SystemLogArchiveIsUploadedIntoTheMailbox()
        {
            using (var context = new MailboxServerContext())
            using (var mailboxManager = new MidaNorManager(context.SessionManager, context.SettingManager, context.FileTransferManager, context.CallbackManager))
            {
                mailboxManager.Initialize();
                var mailbox = mailboxManager.CreateMailbox(mailboxManager.AvailableMailboxModules.Single(x => x.MailboxTypeId == 1));
                LantavoLogFileManager.TryCreateProgramDataFiles(context.DataDirectory);
                File.WriteAllText(Path.Combine(context.DataDirectory, "Server.log"), "server started");
                var logFileManager = new LantavoLogFileManager(context.SettingManager,
                    MailboxServerContext.Answer<ILantavoAccountingLogManager>(call => null), mailboxManager, context.CallbackManager);

                var requestId = Guid.NewGuid();
                logFileManager.UploadSystemLogFilesToMailbox(requestId, Guid.NewGuid(), mailbox.Id, string.Empty);

                System.Runtime.Remoting.Messaging.IMethodCallMessage reply = null;
                for (var i = 0; i < 200 && reply == null; i++)
                {
                    Thread.Sleep(100);
                    reply = context.Callbacks.FirstOrDefault(x => x.MethodName == "ServiceCallbackHandleServerFileUpload" && (Guid)x.InArgs[0] == requestId);
                }

                Assert.NotNull(reply);
                Assert.True((bool)reply.InArgs[1]);
                var archive = Directory.GetFiles(context.ServerSetting.MailboxDirectory, "SystemLog*.zip", SearchOption.AllDirectories).Single();
                using (var zip = ZipFile.OpenRead(archive))
                {
                    Assert.Contains(zip.Entries, x => x.FullName == "Server.log");
                    Assert.Contains(zip.Entries, x => x.FullName == "user_mailboxes.xml");
                }
            }
        }
    }
}
