using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The accounting log archive is uploaded into a mailbox of the mailbox manager, and the client is told that the
    /// upload succeeded (the system log archive from the running server: MailboxServiceTests); the tier totals count
    /// every readable row of a print accounting log.
    /// </summary>
    public class LogFileManagerTests
    {
        [Fact]
        public void AccountingLogArchiveIsUploadedIntoTheMailbox()
        {
            using (var context = new MailboxServerContext())
            using (var mailboxManager = new MidaNorManager(context.SessionManager, context.SettingManager, context.FileTransferManager, context.CallbackManager))
            {
                mailboxManager.Initialize();
                var mailbox = mailboxManager.CreateMailbox(mailboxManager.AvailableMailboxModules.Single(x => x.MailboxTypeId == 1));
                context.ServerSetting.AccountingLogDirectory = Path.Combine(context.DataDirectory, "AccountingLog");
                Directory.CreateDirectory(context.ServerSetting.AccountingLogDirectory);
                using (var accountingLogManager = new LantavoAccountingLogManager(
                    MailboxServerContext.Answer<ILantavoUserAccountingManager>(call => null),
                    MailboxServerContext.Answer<ILantavoTagManager>(call => null),
                    MailboxServerContext.Answer<ILantavoMediaManager>(call => null),
                    MailboxServerContext.Answer<ILantavoPageSizeManager>(call => null),
                    MailboxServerContext.Answer<ILantavoJobManager>(call => null),
                    MailboxServerContext.Answer<ILantavoTargetManager>(call => null),
                    mailboxManager, context.SettingManager,
                    MailboxServerContext.Answer<ILantavoLicenseManager>(call => null),
                    MailboxServerContext.Answer<ILantavoStampPresetManager>(call => null),
                    MailboxServerContext.Answer<ILantavoHotFolderPresetProvider>(call => null),
                    MailboxServerContext.Answer<ILantavoEmailPrintPresetProvider>(call => null)))
                {
                    accountingLogManager.Initialize();
                    var logFileManager = new LantavoLogFileManager(context.SettingManager, accountingLogManager, mailboxManager, context.CallbackManager);

                    var requestId = Guid.NewGuid();
                    logFileManager.UploadAccountingLogFilesToMailbox(requestId, Guid.NewGuid(), mailbox.Id, string.Empty);

                    Assert.True((bool)WaitForUploadReply(context, requestId).InArgs[1]);
                    var archive = Directory.GetFiles(context.ServerSetting.MailboxDirectory, accountingLogManager.AccountingArchiveName(DateTime.Now), SearchOption.AllDirectories).Single();
                    using (var zip = ZipFile.OpenRead(archive))
                    {
                        Assert.Contains(zip.Entries, x => x.FullName.StartsWith("MonoLog-", StringComparison.Ordinal));
                    }
                }
            }
        }

        [Fact]
        public void TierTotalsCountTheRowsAfterAMalformedRowOfAnAccountingLog()
        {
            using (var context = new MailboxServerContext())
            {
                context.ServerSetting.AccountingLogDirectory = Path.Combine(context.DataDirectory, "AccountingLog");
                Directory.CreateDirectory(context.ServerSetting.AccountingLogDirectory);
                using (var accountingLogManager = new LantavoAccountingLogManager(
                    MailboxServerContext.Answer<ILantavoUserAccountingManager>(call => null),
                    MailboxServerContext.Answer<ILantavoTagManager>(call => null),
                    MailboxServerContext.Answer<ILantavoMediaManager>(call => null),
                    MailboxServerContext.Answer<ILantavoPageSizeManager>(call => null),
                    MailboxServerContext.Answer<ILantavoJobManager>(call => null),
                    MailboxServerContext.Answer<ILantavoTargetManager>(call => null),
                    MailboxServerContext.Answer<IMidaNorManager>(call => null), context.SettingManager,
                    MailboxServerContext.Answer<ILantavoLicenseManager>(call => null),
                    MailboxServerContext.Answer<ILantavoStampPresetManager>(call => null),
                    MailboxServerContext.Answer<ILantavoHotFolderPresetProvider>(call => null),
                    MailboxServerContext.Answer<ILantavoEmailPrintPresetProvider>(call => null)))
                {
                    accountingLogManager.Initialize();
                    const string Row = "plan,1,1,1,1,anna,7,,plan.pdf,9000,6000,300,9000,6000,300,{0},Paper,1,0,914.00,A1,"
                        + "01/05/26 10:00:00,01/05/26 10:01:00,10,10,10,10,40,0,0,P,Graphics,Normal,M,COLOR,HotFolder,Plans";
                    File.WriteAllLines(Path.Combine(context.ServerSetting.AccountingLogDirectory, "ColorLog-Jan26.Log"),
                        new[] { string.Format(Row, "1.5"), "plan,1,1,1,1,anna", string.Format(Row, "2.0") });
                    var tier = new LantavoAccountingTierEntry { IsColor = true, MinimumCoverage = 0, MaximumCoverage = 100 };

                    var tierInfo = accountingLogManager.RetrieveAccountingTierInfo(DateTime.MinValue, new[] { tier }).Single();

                    Assert.Equal(3.5, tierInfo.Area, 5);
                }
            }
        }

        private static System.Runtime.Remoting.Messaging.IMethodCallMessage WaitForUploadReply(MailboxServerContext context, Guid requestId)
        {
            for (var i = 0; i < 200; i++)
            {
                var reply = context.Callbacks.FirstOrDefault(x => x.MethodName == "ServiceCallbackHandleServerFileUpload" && (Guid)x.InArgs[0] == requestId);
                if (reply != null)
                {
                    return reply;
                }

                Thread.Sleep(100);
            }

            return null;
        }
    }
}
