using System.IO;
using De.DorraRo;
using De.Lantavo.Server.Logic;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// The file pool keeps the files of the server's jobs and deletes the files that no job uses any more.
    /// </summary>
    [Collection(AccountingDatabaseCollection.Name)]
    public class FilePoolManagerTests
    {
        [Fact]
        public void FilesOfNoJobAreDeletedAndTheFilesOfJobsAreKept()
        {
            using (var context = new JobServerContext())
            {
                var templateId = context.TemplateManager.CreateTemplate(context.TemplateManager.GetDefaultTemplate(LantavoJobTypes.JobScan).JobItem, 0, "Print", "-1", false);
                var used = Path.Combine(context.ServerSetting.FilePoolDirectory, "plan.pdf");
                var orphaned = Path.Combine(context.ServerSetting.FilePoolDirectory, "left-over.pdf");
                File.WriteAllText(used, "%PDF-1.4");
                File.WriteAllText(orphaned, "%PDF-1.4");
                JobQueueTests.SubmitPrintJob(context, templateId, "plan.pdf");
                var filePoolManager = new LantavoFilePoolManager(context.SettingManager, context.JobManager);
                filePoolManager.Initialize();

                filePoolManager.RemoveOrphanedFiles();

                Assert.True(File.Exists(used));
                Assert.False(File.Exists(orphaned));
            }
        }
    }
}
