namespace De.Lantavo.Client.Common.Controllers
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps the job queues of the server; each queue is read again when the server reports its change.
    /// </summary>
    public class LantavoJobQueuesController : LantavoController, ILantavoJobQueuesController
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoJobQueuesController"/> class.
        /// </summary>
        public LantavoJobQueuesController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController)
        {
            var pendingExecutor = this.CreateExecutor(LantavoJobQueue.Queue, this.PendingJobs);
            var finishedExecutor = this.CreateExecutor(LantavoJobQueue.HistoryQueue, this.FinishedJobs);
            var storedExecutor = this.CreateExecutor(LantavoJobQueue.StoredJobsQueue, this.StoredJobs);
            this.FinalizeConstructor(null,
                                     new ChangeDictionary
                                         {
                                             { LantavoChanges.PendingJobs, pendingExecutor },
                                             { LantavoChanges.AllFixedQueues, finishedExecutor },
                                             { LantavoChanges.StoredJobs, storedExecutor },
                                         });
        }

        #endregion

        #region Public members

        /// <inheritdoc />
        public ObservableCollection<LantavoJobItemSubset> PendingJobs { get; } = new ObservableCollection<LantavoJobItemSubset>();

        /// <inheritdoc />
        public ObservableCollection<LantavoJobItemSubset> FinishedJobs { get; } = new ObservableCollection<LantavoJobItemSubset>();

        /// <inheritdoc />
        public ObservableCollection<LantavoJobItemSubset> StoredJobs { get; } = new ObservableCollection<LantavoJobItemSubset>();

        /// <summary>
        /// Traces a step of a target refresh, for following it beside the queue refreshes.
        /// </summary>
        public static void TraceTargetsTest(string text)
        {
            LantavoTracer.TraceDebug("Targets: {0}", text);
        }

        #endregion

        #region Non-public members

        private LantavoTaskExecutionHelper CreateExecutor(LantavoJobQueue queue, ObservableCollection<LantavoJobItemSubset> jobs)
        {
            return new LantavoTaskExecutionHelper("JobQueuesController-" + queue).SetWorker(() => this.UpdateQueueAsync(queue, jobs));
        }

        private async Task UpdateQueueAsync(LantavoJobQueue queue, ObservableCollection<LantavoJobItemSubset> jobs)
        {
            IEnumerable<LantavoJobItemSubset> received = this.ConnectionController.IsLoggedOn
                                                             ? await this.CommunicationContext.ExecuteAsync(service => service.ServiceGetJobsInQueue(queue),
                                                                                                            "service.ServiceGetJobsInQueue()", nameof(this.UpdateQueueAsync)).ConfigureAwait(false)
                                                             : null;
            var subsets = (received ?? Enumerable.Empty<LantavoJobItemSubset>()).Where(x => x != null).ToList();
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => jobs.UpdateFrom(subsets, IdComparer, null)).ConfigureAwait(false);
        }

        private static readonly IEqualityComparer<LantavoJobItemSubset> IdComparer = new LantavoDelegateComparer<LantavoJobItemSubset>((x, y) => x.Id == y.Id);

        #endregion
    }
}
