using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using Xunit;

namespace De.Lantavo.Tests.Model
{
    /// <summary>
    /// The job hierarchy: status transitions, parent links and copies, and the queues that order jobs.
    /// </summary>
    public class JobModelTests
    {
        private static LantavoJobItem CreateJob(params LantavoProcessingStatuses[] objectStatuses)
        {
            var jobItem = new LantavoJobItem();
            var jobFile = new LantavoJobFile();
            var jobPage = new LantavoJobPage();
            var jobArea = new LantavoJobArea();
            var jobPanel = new LantavoJobPanel();
            jobItem.JobFiles.Add(jobFile);
            jobFile.JobPages.Add(jobPage);
            jobItem.JobPages.Add(jobPage);
            jobPage.JobAreas.Add(jobArea);
            jobArea.JobPanels.Add(jobPanel);
            foreach (var status in objectStatuses)
            {
                jobPanel.JobObjects.Add(new LantavoJobObject { Status = status });
            }

            return jobItem;
        }

        [Fact]
        public void SubmittedJobWaitsThenOpensForThePrinterAndKeepsDoNotPrintObjects()
        {
            var jobItem = CreateJob(LantavoProcessingStatuses.Open, LantavoProcessingStatuses.Open | LantavoProcessingStatuses.DoNotPrint);

            jobItem.SetStatusesWaitingFromOpened();
            jobItem.SetStatusesDoNotPrintFromOpenedAndDoNotPrint();
            Assert.Equal(LantavoProcessingStatuses.Waiting | LantavoProcessingStatuses.DoNotPrint, jobItem.GetStatuses());
            Assert.True(jobItem.AllJobObjects().Any(x => x.Status == LantavoProcessingStatuses.WaitPrint));

            Assert.Equal(1, jobItem.SetStatusesOpenedFromWaiting());
            Assert.Equal(LantavoProcessingStatuses.Open | LantavoProcessingStatuses.DoNotPrint, jobItem.GetStatuses());
        }

        [Fact]
        public void HeldJobIsPausedAndCanBeOpenedAgain()
        {
            var jobItem = CreateJob(LantavoProcessingStatuses.Open, LantavoProcessingStatuses.Completed);

            jobItem.SetStatusesPausedFromOpened();
            Assert.True(jobItem.GetStatuses().HasOnly(LantavoProcessingStatuses.Paused | LantavoProcessingStatuses.Completed));

            jobItem.SetStatusesOpenedFromForOpen();
            Assert.Equal(new[] { LantavoProcessingStatuses.Open, LantavoProcessingStatuses.Completed | LantavoProcessingStatuses.Open },
                jobItem.AllJobObjects().Select(x => x.Status).ToArray());
        }

        [Fact]
        public void HoldResumeAndRemoveFollowTheObjectsStatuses()
        {
            var jobItem = CreateJob(LantavoProcessingStatuses.Processing, LantavoProcessingStatuses.Printed);
            Assert.True(jobItem.CanPutOnHold());
            Assert.True(jobItem.CanRemove());

            jobItem.SetStatuses(LantavoProcessingStatuses.Holding, x => x == LantavoProcessingStatuses.Processing);
            Assert.False(jobItem.CanPutOnHold());
            Assert.True(jobItem.CanResume());

            jobItem.SetStatuses(LantavoProcessingStatuses.Done, x => x == LantavoProcessingStatuses.Holding);
            Assert.False(jobItem.CanRemove());
            Assert.True(new LantavoJobItemSubset(jobItem).GetStatuses().HasOnly(LantavoProcessingStatuses.CompletedPrintOut));
        }

        [Fact]
        public void ChildrenAreLinkedToTheirParentsAndCopiesWithoutParentAreDetached()
        {
            var jobItem = CreateJob(LantavoProcessingStatuses.Waiting);
            var jobPage = jobItem.JobPages.Single();
            var jobObject = jobItem.AllJobObjects().Single();
            Assert.Same(jobItem, jobPage.JobFile.JobItem);
            Assert.Same(jobItem, jobObject.JobPanel.JobArea.JobPage.JobItem);

            var copy = jobPage.DeepCloneWithoutParent();
            Assert.Null(copy.JobFile);
            Assert.Null(copy.JobItem);
            Assert.Same(copy, copy.JobAreas.Single().JobPage);
            Assert.Equal(jobObject.Id, copy.JobAreas.Single().JobPanels.Single().JobObjects.Single().Id);
            Assert.Same(jobItem, jobPage.JobFile.JobItem);

            var jobCopy = jobItem.DeepClone();
            Assert.Same(jobCopy.JobPages.Single(), jobCopy.JobFiles.Single().JobPages.Single());

            jobItem.JobFiles.Clear();
            Assert.Null(jobPage.JobFile.JobItem);
        }

        [Fact]
        public void PrioritizedCollectionOrdersByPriorityAndKeepsArrivalOrder()
        {
            var queue = new LantavoPrioritizedCollection<string, LantavoPendingJobPriority>(x => x.StartsWith("u") ? LantavoPendingJobPriority.Urgent : LantavoPendingJobPriority.Normal);
            queue.Include("n1", true);
            queue.Include("n2", true);
            queue.Include("u1", true);
            queue.Include("n0", false);

            Assert.Equal(new[] { "u1", "n0", "n1", "n2" }, queue);
            string first;
            Assert.True(queue.TryGetFirst(out first));
            Assert.Equal("u1", first);
            Assert.Equal(2, queue.RemoveAll(x => x != "n0" && x.StartsWith("n")));
        }

        [Fact]
        public void CategoriesTakeTheirNextItemsAndSeeNewItemsMadeCurrent()
        {
            var queue = new LantavoCategorizedPrioritizedCollection<string, LantavoPendingJobPriority, long>(
                (i, x, p, c) => x.EndsWith(c.ToString()), x => x.StartsWith("u") ? LantavoPendingJobPriority.Urgent : LantavoPendingJobPriority.Normal, false);
            queue.Include("a1", true);
            queue.Include("b2", true);
            queue.Include("c1", true);
            queue.AddOrResetCategory(1);

            string item;
            Assert.True(queue.TryGetNextForCategory(1, out item));
            Assert.Equal("a1", item);
            Assert.True(queue.TryGetNextForCategory(1, out item));
            Assert.Equal("c1", item);
            Assert.False(queue.TryGetNextForCategory(1, out item));
            Assert.False(queue.TryGetNextForCategory(2, out item));

            queue.Include("u1", false);
            Assert.False(queue.TryGetNextForCategory(1, out item));
            queue.Include("x1", false);
            Assert.True(queue.TryGetNextForCategory(1, out item));
            Assert.Equal("x1", item);

            queue.Include("u21", false);
            queue.Include("u31", makeCurrent: true);
            Assert.True(queue.TryGetNextForCategory(1, out item));
            Assert.Equal("u31", item);

            queue.AddOrResetCategory(1);
            Assert.True(queue.TryGetNextForCategory(1, out item));
            Assert.Equal("u1", item);
        }
    }
}
