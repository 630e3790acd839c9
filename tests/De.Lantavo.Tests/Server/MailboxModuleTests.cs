using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.MidaNor;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The folder mailbox module, loaded as the server loads mailbox plug-ins (<c>*Module.dll</c>, factory
    /// <c>De.MidaNor.MidaNorFactory</c>): a mailbox of type 1 takes an uploaded file and lists it.
    /// </summary>
    public class MailboxModuleTests
    {
        [Fact]
        public async Task PlugInMailboxTakesUploadedFileAndListsIt()
        {
            var root = Path.Combine(Path.GetTempPath(), "lantavo-mailbox-" + Guid.NewGuid().ToString("N"));
            try
            {
                var plugIn = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).EnumerateFiles("*Module.dll").Single();
                var factory = (IMidaNorFactory)AppDomain.CurrentDomain.CreateInstanceAndUnwrap(
                    Path.GetFileNameWithoutExtension(plugIn.Name), "De.MidaNor.MidaNorFactory");
                Assert.Contains(1, factory.MailboxTypeIds);

                var mailbox = new MidaNorInfo(factory.MailboxType(1)) { Id = 1001, DisplayName = "Scans", TagType = LantavoTagType.User };
                factory.AutoCompleteMailboxInfo(mailbox);
                using (var wrapper = factory.CreateMailbox(mailbox, root, (c, r, u) => { }, (m, o) => { }, 1000))
                {
                    wrapper.Initialize();
                    var uploaded = new ManualResetEventSlim();
                    var successful = false;
                    wrapper.UploadFinished += (s, e) => { successful = e.Successful; uploaded.Set(); };

                    var helper = await wrapper.PrepareFileUploadAsync(string.Empty, "report", "txt", true);
                    File.WriteAllText(helper.TemporaryFullFilePath, "content");
                    wrapper.UploadFile(new MidaNorRequest(MidaNorRequestType.Upload,
                        new LantavoFileInfoBasic(helper.TemporaryFullFilePath),
                        new LantavoFileInfoBasic(helper.FinalMailboxId, helper.FinalFullFilePath)));

                    Assert.True(uploaded.Wait(TimeSpan.FromSeconds(20)));
                    Assert.True(successful);
                    Assert.False(File.Exists(helper.TemporaryFullFilePath));

                    var rootObject = await wrapper.GetRootAsync(Guid.Empty);
                    var children = await wrapper.GetChildrenAsync(rootObject, Guid.Empty, new MidaNorRequest(MidaNorRequestType.GetChildren, rootObject, null));
                    var file = children.Item1.Single();
                    Assert.Equal("report.txt", file.DisplayName);
                    Assert.Equal("content", File.ReadAllText(file.FullPath));

                    var second = await wrapper.PrepareFileUploadAsync(string.Empty, "report", "txt", true);
                    Assert.NotEqual(helper.FinalFullFilePath, second.FinalFullFilePath);
                }
            }
            finally
            {
                if (Directory.Exists(root))
                {
                    Directory.Delete(root, true);
                }
            }
        }
    }
}
