using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.MidaNor;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    /// <summary>
    /// This is the server side mailbox interface. Please go to De.Lantavo.Server.MidaNorManager for additional documentation
    /// </summary>
    public interface IMidaNorManager : ILantavoPresetManager<MidaNorInfo>
    {
        IEnumerable<MidaNorType> AvailableMailboxModules { get; }

        event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;
        event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

        /// <summary>
        /// The overload without ids is for requests that are not tied to an interaction.
        /// </summary>
        void MailboxRequest(MidaNorRequest request, Guid clientId, Guid? interactionId, Guid? customId);

        void MailboxRequest(MidaNorRequest request, Guid clientId);

        void MailboxAuthentication(MidaNorRequest request, bool canceled, Guid clientId);
        /// <summary>
        /// When doIncrementFileName is true, a numbered name is chosen to avoid overwriting an
        /// existing file.
        /// </summary>
        MidaNorUploadHelper FileUploadPreparations(string fileDestinationFolder, string fileName, string outputFileTypeExtension, int fileMailboxId, bool doIncrementFileName);
        string GetServerFullPath(ILantavoFileInfoBasic sourceFileInfoBasic);

        string GetFileName(ILantavoFileInfoBasic fileInfoBasic);
        string GetExtension(ILantavoFileInfoBasic fileInfoBasic);

        /// <summary>
        /// Stores a code received from an external authorization step for the pending request.
        /// </summary>
        void StoreAuthorizationCode(Guid requestId, string authorizationCode);

        /// <summary>
        /// Creating new Mailbox instance for the action 'request new'
        /// </summary>
        MidaNorInfo CreateMailbox(MidaNorType mailboxType);
        /// <summary>
        /// Empty Mailbox by clearing the directory that is chosen by its Id.
        /// </summary>
        void EmptyMailbox(int mailboxId);
        /// <summary>
        /// Move all files to another directory.
        /// </summary>
        void TransferMailbox(int mailboxId, Guid transferId, Guid clientId);
    }
}
