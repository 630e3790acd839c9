namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using De.DorraRo.FileSystem;

    /// <summary>
    /// A mailbox on the server side: browses, reads and writes the files of one mailbox. An operation that
    /// needs the user to sign in first answers with the sign-in address and no result.
    /// </summary>
    public interface ILantavoServerMailboxModule
    {
        event EventHandler<LantavoDownloadFinishedEventArgs> DownloadFinished;

        event EventHandler<LantavoUploadFinishedEventArgs> UploadFinished;

        MidaNorInfo MailboxInfo { get; }

        bool UseSecureFileShredding { get; set; }

        void Initialize();

        MidaNorObject GetRoot(Guid clientId);

        Tuple<MidaNorObject, Uri, MidaNorException> GetParent(ILantavoFileInfoBasic sourceFileInfoBasic, Guid requestId);

        Tuple<IEnumerable<MidaNorObject>, Uri, MidaNorException> GetChildren(ILantavoFileInfoBasic sourceFileInfoBasic, Guid requestId);

        /// <summary>
        /// Ends a sign-in: whether it succeeded, and the secret and token it gave.
        /// </summary>
        Tuple<bool, string, string> FinishAuthentication(Guid requestId, string authorizationCode, bool canceled);

        void DownloadFile(MidaNorRequest mailboxRequest, Guid? interactionId, Action<bool> callbackProcessTransferNeeded);

        void UploadFile(MidaNorRequest mailboxRequest);

        Tuple<bool, Uri, MidaNorException> TestConnection(MidaNorRequest request);

        /// <summary>
        /// Whether the path exists, the folder used, the sign-in address, the error, the naming schema and counter used.
        /// </summary>
        Tuple<bool, string, Uri, MidaNorException, string, string, int> TestPath(MidaNorRequest request);

        MidaNorUploadHelper PrepareFileUpload(string fileDestinationFolder, string fileName, string outputFileTypeExtension, bool doIncrementFileName);

        string GetServerFullPath(ILantavoFileInfoBasic sourceFileInfoBasic);

        void EmptyMailbox();

        void DeleteMailbox();

        bool ZipMailbox(string destinationArchiveName);
    }
}
