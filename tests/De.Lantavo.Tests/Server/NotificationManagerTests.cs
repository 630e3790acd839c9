using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using De.Lantavo.Server.Logic;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The notification manager sends its e-mails through the e-mail sender to an SMTP server (a local sink here): a
    /// job event sends the notifications configured for it with the meter report (PDF) and the accounting tiers (CSV)
    /// (the test e-mail and a submitted job's notification from the running server: MailboxServiceTests).
    /// </summary>
    public class NotificationManagerTests
    {
        [Fact]
        public void JobCreatedSendsTheNotificationWithMeterReportAndTierReport()
        {
            using (var context = new MailboxServerContext())
            using (var sink = new SmtpSink())
            {
                context.ServerSetting.SystemSetting.SmtpSetting = new LantavoSmtpSetting { ServerName = "127.0.0.1", PortNumber = (uint)sink.Port, SenderName = "printer@example.com" };
                context.ServerSetting.SystemSetting.TouchClientSetting.DefaultLanguage = "en-US";
                EventHandler<NotifyCollectionChangedEventArgs> pendingJobsChanged = null;
                var jobManager = MailboxServerContext.Answer<ILantavoJobManager>(call =>
                {
                    if (call.MethodName == "add_PendingJobsCollectionChanged")
                    {
                        pendingJobsChanged = (EventHandler<NotifyCollectionChangedEventArgs>)call.InArgs[0];
                    }

                    return null;
                });
                using (var manager = CreateManager(context, jobManager))
                {
                    manager.Initialize();
                    manager.AddUpdatePreset(new LantavoNotificationEntry
                    {
                        DisplayName = "Jobs",
                        IsActive = true,
                        Notifications = LantavoNotificationTypes.JobCreated | LantavoNotificationTypes.MeteredEmailSending,
                        Recipients = new List<string> { "admin@example.com" },
                        Subject = "Job created",
                        Text = "A job was created.",
                        AttachRawInfo = true
                    });

                    pendingJobsChanged(jobManager, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new LantavoJobItemSubset()));

                    string message;
                    Assert.True(sink.Messages.TryTake(out message, TimeSpan.FromSeconds(60)));
                    Assert.Contains("Subject: Job created", message);
                    Assert.StartsWith("%PDF", Encoding.ASCII.GetString(Attachment(message, ".pdf")));
                    Assert.StartsWith("Tier,2026-11", Encoding.UTF8.GetString(Attachment(message, "accountingtiers.csv")).TrimStart('\uFEFF'));
                }
            }
        }

        private static LantavoNotificationManager CreateManager(MailboxServerContext context, ILantavoJobManager jobManager)
        {
            var tier = new LantavoAccountingTierEntry { Id = 1, DisplayName = "Tier A", IsActive = true };
            var accountingLogManager = MailboxServerContext.Answer<ILantavoAccountingLogManager>(call =>
            {
                switch (call.MethodName)
                {
                    case "RetrieveAccountingTierInfo":
                        return new[] { new LantavoAccountingTierInfo(tier, 2.5, new DateTime(2026, 11, 1), new DateTime(2026, 12, 1)) };
                    case "RetrieveRawLogFileArchive":
                        var archive = Path.Combine(context.DataDirectory, "accounting.zip");
                        using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
                        {
                            zip.CreateEntry("color.log");
                        }

                        return archive;
                    case "AccountingArchiveName":
                        return "AccountingLog.zip";
                    default:
                        return null;
                }
            });
            return new LantavoNotificationManager(context.SessionManager, context.SettingManager,
                MailboxServerContext.Answer<ILantavoTargetManager>(call => null),
                jobManager ?? MailboxServerContext.Answer<ILantavoJobManager>(call => null),
                accountingLogManager,
                MailboxServerContext.Answer<ILantavoUserAccountingProvider>(call => null),
                MailboxServerContext.Answer<ILantavoListEntryProvider<LantavoAccountingTierEntry>>(call =>
                    call.MethodName == "get_ActiveListEntries" ? new ObservableCollection<LantavoAccountingTierEntry> { tier } : null),
                new LantavoEmailSender());
        }

        /// <summary>
        /// The content of the first base64 attachment of the message whose name ends with <paramref name="nameEnd"/>.
        /// </summary>
        private static byte[] Attachment(string message, string nameEnd)
        {
            var lines = message.Replace("\r", string.Empty).Split('\n');
            var start = Array.FindIndex(lines, x => x.Contains("name=") && x.TrimEnd('"').EndsWith(nameEnd, StringComparison.Ordinal));
            Assert.True(start >= 0, "no attachment " + nameEnd);
            var body = Array.FindIndex(lines, start, x => x.Length == 0) + 1;
            var content = string.Concat(lines.Skip(body).TakeWhile(x => x.Length > 0 && !x.StartsWith("--", StringComparison.Ordinal)));
            return Convert.FromBase64String(content);
        }
    }
}
