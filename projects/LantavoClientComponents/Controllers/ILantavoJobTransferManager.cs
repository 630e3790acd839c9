namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps backup copies of jobs and transfers their files to and from the server.
    /// </summary>
    public interface ILantavoJobTransferManager : ILantavoDownloadAcceptor, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets a value indicating whether a download is pending.
        /// </summary>
        bool DownloadPending { get; }

        /// <summary>
        /// Keeps a backup of the job and uploads its files.
        /// </summary>
        void AddJobForTransfer(Guid jobKey, LantavoJobItem jobItem);

        /// <summary>
        /// Gets the backup of the job.
        /// </summary>
        bool TryGetJobForBackup(Guid jobKey, out LantavoJobItem jobItem);

        /// <summary>
        /// Removes the backup of the job.
        /// </summary>
        bool TryRemoveJobFromBackup(Guid jobKey);

        /// <summary>
        /// Removes the stored files of the job.
        /// </summary>
        void ClearBackupStorage(LantavoJobItem jobItem);

        /// <summary>
        /// Removes all stored files.
        /// </summary>
        void ClearBackupStorage();

        /// <summary>
        /// Gets all backups by job key.
        /// </summary>
        IEnumerable<KeyValuePair<Guid, LantavoJobItem>> GetAllBackupJobs();

        /// <summary>
        /// Gets the local paths of the files of the job, in file order.
        /// </summary>
        IEnumerable<string> GetFilesForUpload(Guid jobKey);

        /// <summary>
        /// Uses the file transfer controller for the transfers.
        /// </summary>
        void RegisterFileTransferController(ILantavoFileTransferController fileTransferController);

        /// <summary>
        /// Asks the server for the source file of the job file.
        /// </summary>
        void DownloadSourceForJobFile(LantavoJobFile jobFile);

        /// <summary>
        /// Gets a value indicating whether a backup of the job is kept.
        /// </summary>
        bool ContainsBackupJob(Guid jobKey);
    }
}
