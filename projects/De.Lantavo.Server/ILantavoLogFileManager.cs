using System;

namespace De.Lantavo.Server
{
    public interface ILantavoLogFileManager
    {
        /// <summary>
        /// method calls the method that upload the current system log file and stores the mailbox request as receipt.
        /// </summary>
        /// <param name="requestId">Is the Id of the interaction (>fileInteraction 'container' request)</param>
        /// <param name="clientId">Is the id that starts the interaction with the server process</param>
        /// <param name="path">needed for transfer to mailbox module</param>
        void UploadSystemLogFilesToMailbox(Guid requestId, Guid clientId, int mailboxId, string path);
        /// <summary>
        /// method calls the method that upload the current accounting log file and stores the mailbox request as receipt.
        /// </summary>
        /// <param name="path">needed for transfer to mailbox module</param>
        void UploadAccountingLogFilesToMailbox(Guid requestId, Guid clientId, int mailboxId, string path);
    }
}
