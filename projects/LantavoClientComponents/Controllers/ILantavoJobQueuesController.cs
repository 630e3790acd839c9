namespace De.Lantavo.Client.Common.Controllers
{
    using System.Collections.ObjectModel;
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps the job queues of the server: pending, finished and stored jobs.
    /// </summary>
    public interface ILantavoJobQueuesController : ILantavoController
    {
        /// <summary>
        /// Gets the jobs waiting in the queue.
        /// </summary>
        ObservableCollection<LantavoJobItemSubset> PendingJobs { get; }

        /// <summary>
        /// Gets the jobs of the history queue.
        /// </summary>
        ObservableCollection<LantavoJobItemSubset> FinishedJobs { get; }

        /// <summary>
        /// Gets the stored jobs.
        /// </summary>
        ObservableCollection<LantavoJobItemSubset> StoredJobs { get; }
    }
}
