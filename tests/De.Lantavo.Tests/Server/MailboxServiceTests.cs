using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Server;
using De.Lantavo.Tests.Client;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Mailboxes, e-mail and the log upload of the running server, driven by a client over the service: a new folder
    /// mailbox takes a file into its folder, the test e-mail and a submitted job's notification reach the SMTP sink, the
    /// notification placeholders are listed, the system log archive lands in a mailbox.
    /// </summary>
    [Collection(RunningServerCollection.Name)]
    public class MailboxServiceTests : IClassFixture<ClientServerFixture>
    {
        private readonly ClientServerFixture _fixture;

        public MailboxServiceTests(ClientServerFixture fixture)
        {
            _fixture = fixture;
        }

        private static MidaNorInfo CreateFolderMailbox(ILantavoService service)
        {
            return service.ServiceCreateMailbox(service.ServiceGetAvailableMailboxModules().Single(x => x.MailboxTypeId == 1));
        }

        [Fact]
        public void NotificationPlaceholdersAreListed()
        {
            ServiceCallbackRecorder.WithClient((service, recorder) => Assert.Contains(service.ServiceGetNotificationPlaceholders(), x => x.NotificationEvents != LantavoNotificationTypes.None));
        }

        [Fact]
        public void NewMailboxTakesAFileIntoItsFolderAndListsIt()
        {
            ServiceCallbackRecorder.WithClient((service, recorder) =>
            {
                var mailbox = CreateFolderMailbox(service);
                var source = Path.Combine(_fixture.DataDirectory, "report.txt");
                File.WriteAllText(source, "content");

                service.ServiceMailboxRequest(new MidaNorRequest(MidaNorRequestType.Upload, new LantavoFileInfoBasic(source), new LantavoFileInfoBasic(mailbox.Id, "report.txt")));
                var request = new MidaNorRequest(MidaNorRequestType.GetChildren, new LantavoFileInfoBasic(mailbox.Id, string.Empty), null);
                service.ServiceMailboxRequest(request);

                var response = (MidaNorResponse)recorder.WaitFor("ServiceCallbackHandleMailboxResponseMailboxObjects", x => (Guid)x[0] == request.RequestId)[1];
                // The session goes on after the two-way callback.
                Assert.Contains(service.ServiceGetMailboxes(), x => x.Id == mailbox.Id);
                var listed = Assert.Single(response.MailboxObjects);
                Assert.Equal("report.txt", listed.DisplayName);
                Assert.Equal("content", File.ReadAllText(Directory.GetFiles(Path.Combine(_fixture.DataDirectory, "Data", "Mailbox"), "report.txt", SearchOption.AllDirectories).Single()));
            });
        }

        [Fact]
        public void TestEmailReachesTheSmtpSinkAndItsResultIsCalledBack()
        {
            using (var sink = new SmtpSink())
            {
                ServiceCallbackRecorder.WithClient((service, recorder) =>
                {
                    var id = Guid.NewGuid();
                    service.ServiceSendTestEmail(new LantavoSmtpSetting { ServerName = "127.0.0.1", PortNumber = (uint)sink.Port, SenderName = "printer@example.com" },
                        id, "admin@example.com", "Test", "It works.");

                    string message;
                    Assert.True(sink.Messages.TryTake(out message, TimeSpan.FromSeconds(60)));
                    Assert.Contains("To: admin@example.com", message);
                    Assert.Contains("Subject: Test", message);
                    Assert.Equal(LantavoEmailSender.SmtpResultSuccess, recorder.WaitFor("ServiceCallbackReportTestEmailResult", x => (Guid)x[0] == id)[1]);
                });
            }
        }

        [Fact]
        public void SubmittedJobSendsTheJobCreatedNotification()
        {
            using (var sink = new SmtpSink())
            {
                ServiceCallbackRecorder.WithClient((service, recorder) =>
                {
                    service.ServiceAddInstalledPrinter(service.ServiceGetAvailablePrinterInfos().Single().ToInstalledPrinter());
                    var setting = service.ServiceGetServerSetting();
                    setting.SmtpSetting = new LantavoSmtpSetting { ServerName = "127.0.0.1", PortNumber = (uint)sink.Port, SenderName = "printer@example.com" };
                    service.ServiceUpdateServerSetting(setting);
                    service.ServiceAddUpdateNotifications(new[]
                    {
                        new LantavoNotificationEntry
                        {
                            DisplayName = "Jobs", IsActive = true, Notifications = LantavoNotificationTypes.JobCreated,
                            Recipients = new List<string> { "admin@example.com" }, Subject = "Job created", Text = "A job was created."
                        }
                    });
                    var customId = Guid.NewGuid();
                    service.ServiceConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = LantavoJobTypes.Print, RequestedTemplateType = LantavoTemplateType.Default });
                    var jobItem = (LantavoJobItem)recorder.WaitFor("ServiceCallbackHandleJobItemResult", x => (Guid)x[1] == customId)[2];

                    // The job is submitted for a local user that signed in.
                    service.ServiceSaveUsers(new[] { new LantavoUser { DisplayName = "Mail user", Password = "ma1l" } }, false);
                    var authentication = service.ServiceAuthenticateUser(new LantavoCredential { Identifier = "Mail user", Password = "ma1l" });
                    service.ServiceSubmitJobItem(jobItem, LantavoSubmissionMode.Print, authentication.AuthenticationToken);

                    string message;
                    Assert.True(sink.Messages.TryTake(out message, TimeSpan.FromSeconds(60)));
                    Assert.Contains("To: admin@example.com", message);
                    Assert.Contains("Subject: Job created", message);
                });
            }
        }

        [Fact]
        public void SystemLogArchiveLandsInTheMailbox()
        {
            ServiceCallbackRecorder.WithClient((service, recorder) =>
            {
                var mailbox = CreateFolderMailbox(service);
                var requestId = Guid.NewGuid();

                service.ServiceCustomFilesToMailbox(requestId, LantavoCustomUploadCategory.SystemLogFiles, mailbox.Id, string.Empty);

                Assert.True((bool)recorder.WaitFor("ServiceCallbackHandleServerFileUpload", x => (Guid)x[0] == requestId)[1]);
                var archive = Directory.GetFiles(Path.Combine(_fixture.DataDirectory, "Data", "Mailbox"), "SystemLog*.zip", SearchOption.AllDirectories).Single();
                using (var zip = ZipFile.OpenRead(archive))
                {
                    Assert.Contains(zip.Entries, x => x.FullName.EndsWith("user_mailboxes.xml", StringComparison.Ordinal));
                    // The server's trace, which its settings file names in its data folder.
                    Assert.Contains(zip.Entries, x => x.FullName.EndsWith("LantavoServer.log", StringComparison.Ordinal));
                }
            });
        }
    }
}
