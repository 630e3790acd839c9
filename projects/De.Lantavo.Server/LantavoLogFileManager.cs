using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.MidaNor;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Provides methods for creating system log file archives and uploading them to the user's mailbox.
    /// </summary>
    public class LantavoLogFileManager : ILantavoLogFileManager
    {
        #region Constants
        /// <summary>
        /// File name of the folder list; it is looked up in the application base directory when
        /// seeding program data and in the server data directory when building the system log
        /// archive.
        /// </summary>
        private const string _systemLogFileListXml = "SystemLogFolders.xml";
        #endregion

        #region Fields
        private ILantavoSettingManager _settingManager;
        private ILantavoAccountingLogManager _userAccountingManager;
        private IMidaNorManager _mailboxManager;

        private readonly ILantavoCallbackManager _callbackManager;

        /// <summary>
        /// Maps each mailbox request passed to the mailbox manager to its request ID (Item1) and
        /// client ID (Item2), so the UploadFinished handler can tell the right client. Entries are
        /// removed only when a finished event comes for a known request.
        /// </summary>
        private ConcurrentDictionary<MidaNorRequest, Tuple<Guid, Guid>> _dictionaryMailboxRequestToRequestId;
        #endregion

        #region Constructors, Destructors
        /// <summary>
        /// Initializes a new instance of the LantavoLogFileManager class.
        /// </summary>
        /// <param name="settingManager">Client setting manager (injected).</param>
        /// <param name="accountingLogManager">Accounting log manager (injected).</param>
        /// <param name="mailboxManager">Mailbox manager (injected).</param>
        /// <param name="callbackManager">Callback manager (injected).</param>
        [LantavoTraceEntryExit]
        [Inject]
        public LantavoLogFileManager(ILantavoSettingManager settingManager, ILantavoAccountingLogManager accountingLogManager, IMidaNorManager mailboxManager, ILantavoCallbackManager callbackManager)
        {
            if (settingManager == null)
            {
                throw new ArgumentNullException("settingManager");
            }

            if (accountingLogManager == null)
            {
                throw new ArgumentNullException("accountingLogManager");
            }

            if (mailboxManager == null)
            {
                throw new ArgumentNullException("mailboxManager");
            }

            if (callbackManager == null)
            {
                throw new ArgumentNullException("callbackManager");
            }

            this._settingManager = settingManager;
            this._userAccountingManager = accountingLogManager;
            this._mailboxManager = mailboxManager;
            // Subscribing here means every finished upload of the mailbox manager reaches this
            // handler, including uploads this class did not start; those are ignored because they
            // are not in the dictionary.
            this._mailboxManager.UploadFinished += MailboxManager_UploadFinished;
            this._callbackManager = callbackManager;
            this._dictionaryMailboxRequestToRequestId = new ConcurrentDictionary<MidaNorRequest, Tuple<Guid, Guid>>();
        }
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Copies the folder list XML from the application base directory into the target folder
        /// through ReplaceXmlIfNecessary, so the server data directory holds the list read by
        /// UploadSystemLogFilesToMailbox.
        /// </summary>
        public static void TryCreateProgramDataFiles(String targetFolder)
        {
            var sourceFolder = AppDomain.CurrentDomain.BaseDirectory;

            LantavoXmlManager.ReplaceXmlIfNecessary(_systemLogFileListXml, sourceFolder, targetFolder);
        }

        /// <summary>
        /// Creates a system log archive and uploads it to the passed mailbox.
        /// </summary>
        /// <param name="requestId">The ID of the upload request.</param>
        /// <param name="clientId">The ID of the client, which requested the upload.</param>
        /// <param name="mailboxId">The ID of the target mailbox.</param>
        /// <param name="path">The target path for upload.</param>
        [LantavoTraceEntryExit]
        public void UploadSystemLogFilesToMailbox(Guid requestId, Guid clientId, int mailboxId, String path)
        {
            // Set to an empty string before the try so that the finally block always has a value
            // to pass to File.Delete.
            var archivePath = String.Empty;

            try
            {
                // Create archive
                archivePath = LantavoNewTools.GetTempFileName("zip");
                var server_data_folder = this._settingManager.ServerDataDirectory;
                var fileListXml = Path.Combine(server_data_folder, _systemLogFileListXml);

                // The archive is built from the folder list kept in the server data directory, so
                // TryCreateProgramDataFiles has to have placed it there first.
                LantavoFileListHelper.CreateArchiveFromFileListXml(archivePath, fileListXml, server_data_folder, /*includePath*/ true);

                // Invariant culture keeps the name free of local date separators; for example
                // 14:05 on 3 March 2024 gives "SystemLog2024-03-03T14_05", with '_' standing in
                // for ':', which file names cannot hold.
                var targetFileName = String.Format(CultureInfo.InvariantCulture, "SystemLog{0:yyyy-MM-ddTHH_mm}", DateTime.Now);

                ILantavoFileInfo archiveInfo = new LantavoFileInfo(archivePath);

                // A missing or empty archive counts as failure, and the client is told at once
                // because no mailbox request, and so no finished event, will follow.
                if (!File.Exists(archivePath) || archiveInfo.Size == 0)
                {
                    LantavoTracer.TraceError("Accounting log archive {0} not created.", archivePath);
                    this.NotifyClient(requestId, clientId, false);
                    return;
                }

                this.DoUploadFile(requestId, clientId, mailboxId, path, archivePath, targetFileName);
            }
            finally
            {
                // The temporary archive is deleted on every path; DoUploadFile has already copied
                // it to the upload helper's temporary path, so the upload does not depend on this
                // file.
                File.Delete(archivePath);
            }
        }

        /// <summary>
        /// Creates an accounting log archive and uploads it to the passed mailbox.
        /// </summary>
        /// <param name="requestId">The ID of the upload request.</param>
        /// <param name="clientId">The ID of the client, which requested the upload.</param>
        /// <param name="mailboxId">The ID of the target mailbox.</param>
        /// <param name="path">The target path for upload.</param>
        [LantavoTraceEntryExit]
        public void UploadAccountingLogFilesToMailbox(Guid requestId, Guid clientId, int mailboxId, String path)
        {
            var archivePath = String.Empty;
            try
            {
                // DateTime.MinValue is passed as the starting point, so the raw log archive covers
                // the whole accounting log history.
                archivePath = this._userAccountingManager.RetrieveRawLogFileArchive(DateTime.MinValue);
                // Only the base name is kept because DoUploadFile passes the extension "zip"
                // separately to the upload preparations.
                var targetFileName = Path.GetFileNameWithoutExtension(this._userAccountingManager.AccountingArchiveName(DateTime.Now));

                ILantavoFileInfo archiveInfo = new LantavoFileInfo(archivePath);

                if (!File.Exists(archivePath) || archiveInfo.Size == 0)
                {
                    LantavoTracer.TraceError("Accounting log archive {0} not created.", archivePath);
                    this.NotifyClient(requestId, clientId, false);
                    return;
                }

                this.DoUploadFile(requestId, clientId, mailboxId, path, archivePath, targetFileName);
            }
            finally
            {
                // The archive returned by the accounting manager is deleted on every path, success
                // or failure.
                File.Delete(archivePath);
            }
        }

        /// <summary>
        /// Handles the general steps of preparing for an upload to a mailbox: Creating a temporary file with correct file path,
        /// creating a mailbox request, registering this mailbox request and passing it to the mailbox manager.
        /// </summary>
        /// <param name="requestId">The ID of the upload request.</param>
        /// <param name="clientId">The ID of the client, which requested the upload.</param>
        /// <param name="mailboxId">The ID of the mailbox for the upload.</param>
        /// <param name="pathInMailbox">The path inside the mailbox, where the file shall be uploaded. If the path is empty,
        /// the file will be uploaded to the default path inside the mailbox.</param>
        /// <param name="targetFileName">The name for the created file.</param>
        /// <param name="sourceFile">The path of an existing, non-temporary file.</param>
        private void DoUploadFile(Guid requestId, Guid clientId, int mailboxId, String pathInMailbox, String sourceFile, String targetFileName)
        {
            // A null helper means preparation failed; the client is then told of the failure
            // because no request will be queued.
            var uploadHelper = this._mailboxManager.FileUploadPreparations(pathInMailbox, targetFileName, "zip", mailboxId, false);

            if (uploadHelper != null)
            {
                try
                {
                    // Overwrites any file already at the temporary path. The source stays with the
                    // caller, which deletes it after this method returns.
                    File.Copy(sourceFile, uploadHelper.TemporaryFullFilePath, true);

                    var mailboxRequest = new MidaNorRequest(
                                            MidaNorRequestType.FileUpload,
                                            new LantavoFileInfoBasic(uploadHelper.TemporaryFullFilePath),
                                            new LantavoFileInfoBasic(uploadHelper.FinalMailboxId, uploadHelper.FinalFullFilePath));

                    var targetMailbox = this._mailboxManager.Presets.FirstOrDefault(x => x.Id == mailboxId);

                    if (targetMailbox != null && targetMailbox.Group == MidaNorGroup.MailByLantavo)
                    {
                        // For mailboxes of the MailByLantavo group, the path argument is used as
                        // the recipient email address instead of a folder path.
                        mailboxRequest.CurrentRecipientEmailAddress = pathInMailbox;
                    }

                    // Registered before MailboxRequest is called so that an UploadFinished event
                    // raised during or right after that call still finds the entry.
                    this._dictionaryMailboxRequestToRequestId.TryAdd(mailboxRequest, new Tuple<Guid, Guid>(requestId, clientId));

                    // Success is reported only later through UploadFinished; here only queueing
                    // errors are handled.
                    this._mailboxManager.MailboxRequest(mailboxRequest, Guid.Empty);
                }
                catch (UnauthorizedAccessException exception)
                {
                    // The four catch blocks share one action: tell the client of the failure and
                    // trace. Any other exception type propagates to the caller.
                    this.NotifyClient(requestId, clientId, false);
                    LantavoTracer.TraceError("Error copying file for mailbox upload: {0}", exception.MessageAndType());
                }
                catch (ArgumentException exception)
                {
                    this.NotifyClient(requestId, clientId, false);
                    LantavoTracer.TraceError("Error copying file for mailbox upload: {0}", exception.MessageAndType());
                }
                catch (NotSupportedException exception)
                {
                    this.NotifyClient(requestId, clientId, false);
                    LantavoTracer.TraceError("Error copying file for mailbox upload: {0}", exception.MessageAndType());
                }
                catch (IOException exception)
                {
                    this.NotifyClient(requestId, clientId, false);
                    LantavoTracer.TraceError("Error copying file for mailbox upload: {0}", exception.MessageAndType());
                }
            }
            else
            {
                this.NotifyClient(requestId, clientId, false);
                LantavoTracer.TraceError("Error during file upload preparations.");
            }
        }

        /// <summary>
        /// Notifies the client about the result of a file upload request.
        /// </summary>
        /// <param name="requestId">The request id of the original upload request.</param>
        /// <param name="clientId">The client id of the client, which sent the original request.</param>
        /// <param name="success">True if the request was successful, false otherwise.</param>
        private void NotifyClient(Guid requestId, Guid clientId, bool success)
        {
            try
            {
                // A client whose callback channel is gone raises one of the two caught exceptions;
                // these are only traced, so a lost notification never breaks the upload flow.
                this._callbackManager.Execute(clientId, service => service.ServiceCallbackHandleServerFileUpload(requestId, success));
            }
            catch (ObjectDisposedException exception)
            {
                LantavoTracer.TraceError("Failed to send notification to client: {0}", exception.MessageAndType());
            }
            catch (InvalidOperationException exception)
            {
                LantavoTracer.TraceError("Failed to send notification to client: {0}", exception.MessageAndType());
            }
        }

        /// <summary>
        /// Handles the UploadFinished event of the mailbox manager. Checks the upload requests and notifies the client about the result.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="eventArgs">The event's arguments.</param>
        [LantavoTraceEntryExit]
        private void MailboxManager_UploadFinished(Object sender, LantavoUploadFinishedEventArgs eventArgs)
        {
            // Exceptions are all swallowed and traced so that a failure in the handler does not
            // propagate into the mailbox manager raising the event.
            try
            {
                if (eventArgs == null)
                {
                    return;
                }

                Tuple<Guid, Guid> requestAndClientId;

                if (eventArgs.Request != null && this._dictionaryMailboxRequestToRequestId.TryGetValue(eventArgs.Request, out requestAndClientId))
                {
                    // The client is notified before the entry is removed. TryGetValue and
                    // TryRemove are separate steps, so two events for the same request could both
                    // notify.
                    this.NotifyClient(requestAndClientId.Item1, requestAndClientId.Item2, eventArgs.Successful);
                    this._dictionaryMailboxRequestToRequestId.TryRemove(eventArgs.Request, out requestAndClientId);
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
        #endregion
    }
}
