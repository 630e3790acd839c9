using System;
using System.Collections.ObjectModel;
using De.DalnoVel;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    /// Processes the submitted scan jobs on the client (convert, stamp, upload) and keeps their history.
    /// </summary>
    public interface ILantavoClientScanJobManager
    {
        /// <summary>
        /// Gets the processed scan jobs.
        /// </summary>
        ReadOnlyObservableCollection<LantavoJobItemSubset> JobHistory { get; }

        /// <summary>
        /// Raised when a scan job was processed.
        /// </summary>
        event EventHandler<LantavoJobItemSubsetEventArgs> JobProcessingFinished;

        /// <summary>
        /// Queues a scan job for processing.
        /// </summary>
        bool EnqueueScanJob(LantavoJobItem jobItem);
    }
}
