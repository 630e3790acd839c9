using System;
using System.IO;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Server;
using Xunit;

namespace De.Lantavo.Tests.Server
{
    /// <summary>
    /// Print jobs through the server's job manager: built from a template, given a file, submitted into the pending
    /// queue, moved, held back by a paused queue or until their security token releases them, and handed to their printer.
    /// </summary>
    [Collection(AccountingDatabaseCollection.Name)]
    public class JobQueueTests
    {
        private const long PrinterId = 5;

        internal static LantavoJobItem SubmitPrintJob(JobServerContext context, Guid templateId, string fileName, string securityToken = null)
        {
            var customId = Guid.NewGuid();
            context.JobManager.ConstructNewJobItem(customId, new LantavoTemplateRequestOption { JobType = LantavoJobTypes.Print, RequestedTemplateType = LantavoTemplateType.Specific, TemplateId = templateId });
            var result = context.WaitForCallback("ServiceCallbackHandleJobItemResult", x => (Guid)x[1] == customId);
            Assert.Equal(LantavoJobItemResult.Success, (LantavoJobItemResult)result[0]);
            var jobItem = (LantavoJobItem)result[2];

            // The file as the size detection describes it: one A3 page.
            var fileDetail = new LantavoFileDetail { HashCode = fileName, OriginalFileName = fileName, FilePoolFileName = Path.Combine(context.ServerSetting.FilePoolDirectory, fileName), FileType = LantavoFileType.Pdf };
            fileDetail.PageDetails.Add(new LantavoPdfPageDetail { PageIndex = 0, Size = new LantavoMillimeterSize(420, 297) });
            context.JobManager.StoreFileDetail(fileDetail);
            var jobFile = context.JobManager.ConstructNewJobFile(context.JobManager.RetrieveFileDetailByFingerprint(fileName), fileName, templateId);
            jobItem.JobFiles.Add(jobFile);
            foreach (var jobPage in jobFile.JobPages)
            {
                jobItem.JobPages.Add(jobPage);
            }

            foreach (var jobArea in jobItem.AllJobAreas())
            {
                jobArea.TargetId = PrinterId;
            }

            if (securityToken != null)
            {
                jobItem.SecurePrintingMode = LantavoSecurePrintingMode.Token;
                jobItem.SecurePrintingToken = securityToken;
            }

            context.JobManager.StoreSubmittedJobItem(jobItem, LantavoSubmissionMode.Print, new LantavoSessionAuthenticationInfo(null));
            return jobItem;
        }

        [Fact]
        public void SubmittedPrintJobIsQueuedMovedPausedAndHandedToItsPrinter()
        {
            using (var context = new JobServerContext())
            {
                var templateId = context.TemplateManager.CreateTemplate(context.TemplateManager.GetDefaultTemplate(LantavoJobTypes.JobScan).JobItem, 0, "Print", "-1", false);

                var first = SubmitPrintJob(context, templateId, "plan.pdf");
                var second = SubmitPrintJob(context, templateId, "site.pdf");

                var pending = context.JobManager.RetrievePendingJobs().ToList();
                Assert.Equal(new[] { first.Id, second.Id }, pending.Select(x => x.Id).Take(2));
                Assert.Equal("-", pending[0].JobOwner);
                Assert.All(context.JobManager.GetJobItem(first.Id).AllJobObjects(), x => Assert.Equal(LantavoProcessingStatuses.Waiting, x.Status));

                // The second job is moved to the front.
                context.JobManager.MovePendingJobs(new[] { second.Id }, 0, false);
                Assert.Equal(new[] { second.Id, first.Id }, context.JobManager.RetrievePendingJobs().Select(x => x.Id));

                // A paused queue is reported as such; released again, the printer gets the first job of the queue.
                context.JobManager.PendingJobsQueueStatus = LantavoPendingJobsQueueStatus.Pause;
                Assert.True(context.ServerSetting.ServerSettingDynamic.IsJobManagerPaused);
                context.JobManager.PendingJobsQueueStatus = LantavoPendingJobsQueueStatus.None;
                Assert.False(context.ServerSetting.ServerSettingDynamic.IsJobManagerPaused);

                context.JobManager.ResetNextJobItemForPrinter(PrinterId);
                var next = context.JobManager.GetNextJobItemForPrinter(PrinterId);
                Assert.Equal(second.Id, next.Id);
                Assert.All(next.AllJobObjects(), x => Assert.Equal(LantavoProcessingStatuses.Open, x.Status));
            }
        }

        [Fact]
        public void TokenJobIsHeldUntilItsTokenReleasesIt()
        {
            using (var context = new JobServerContext())
            {
                var templateId = context.TemplateManager.CreateTemplate(context.TemplateManager.GetDefaultTemplate(LantavoJobTypes.JobScan).JobItem, 0, "Print", "-1", false);
                var jobItem = SubmitPrintJob(context, templateId, "plan.pdf", "4711");

                Assert.Equal(LantavoWaitingReasons.WaitingForSecurityRelease, context.JobManager.RetrievePendingJobs().Single(x => x.Id == jobItem.Id).GetWaitingReasons());
                context.JobManager.ResetNextJobItemForPrinter(PrinterId);
                Assert.Null(context.JobManager.GetNextJobItemForPrinter(PrinterId));

                context.JobManager.ReleasePendingJobsWithSecurityToken("4711", new[] { jobItem.Id });

                context.JobManager.ResetNextJobItemForPrinter(PrinterId);
                Assert.Equal(jobItem.Id, context.JobManager.GetNextJobItemForPrinter(PrinterId).Id);
            }
        }

        [Fact]
        public void DeleteRemovesAFinishedJobFromHistoryAndKeepsAWaitingOne()
        {
            using (var context = new JobServerContext())
            {
                var templateId = context.TemplateManager.CreateTemplate(context.TemplateManager.GetDefaultTemplate(LantavoJobTypes.JobScan).JobItem, 0, "Print", "-1", false);
                var canceled = SubmitPrintJob(context, templateId, "plan.pdf");
                var waiting = SubmitPrintJob(context, templateId, "site.pdf");
                var authentication = new LantavoSessionAuthenticationInfo(null);

                // The first job is canceled while it prints, which moves it to the history queue.
                context.JobManager.ResetNextJobItemForPrinter(PrinterId);
                foreach (var jobObject in context.JobManager.GetNextJobItemForPrinter(PrinterId).AllJobObjects())
                {
                    context.JobManager.UpdateJobObjectStatus(jobObject.Id, LantavoProcessingStatuses.Printing, null);
                }
                context.JobManager.ModifyJobStatus(new[] { canceled.Id }, LantavoJobItemModification.CancelFromPending, authentication);
                Assert.Contains(canceled.Id, context.JobManager.RetrieveAllFinishedJobs().Select(x => x.Id));

                // Left the pending queue, the job is read from the database again: its canceled state is written first.
                context.WaitForJobStorageWrites();

                context.JobManager.ModifyJobStatus(new[] { canceled.Id, waiting.Id }, LantavoJobItemModification.Delete, authentication);
                Assert.DoesNotContain(canceled.Id, context.JobManager.RetrieveAllFinishedJobs().Select(x => x.Id));
                Assert.False(context.JobManager.GetJobItem(canceled.Id).IsVisible);
                Assert.Contains(waiting.Id, context.JobManager.RetrievePendingJobs().Select(x => x.Id));
            }
        }

        [Fact]
        public void NewJobFromAJobThatIsGoneIsAnsweredAsDeleted()
        {
            using (var context = new JobServerContext())
            {
                const long goneJobId = 4711;
                Assert.Null(context.JobManager.GetJobItem(goneJobId));

                var customId = Guid.NewGuid();
                context.JobManager.ConstructNewJobItemFromExisting(customId, goneJobId, false, false, null, false);

                var result = context.WaitForCallback("ServiceCallbackHandleJobItemResult", x => (Guid)x[1] == customId);
                Assert.Equal(LantavoJobItemResult.ErrorJobDeleted, (LantavoJobItemResult)result[0]);
                Assert.Null(result[2]);
            }
        }
    }
}
