/*
 * Routes client file interactions to the mailbox layer in offline mode. A card enters through
 * HandleInitiateFileInteraction and is dispatched by category. The stamp and add paths normally
 * end in RequestDownload, which stores the card under the new request's id and asks the mailbox
 * manager to copy the file to a server path. When DownloadFinished is raised, the card is removed
 * by that id and dispatched again by category. The finish step then registers an image or font
 * preset, or reports completion to the file detail manager. The catalog of pending cards is the
 * state shared between the request and completion paths.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.MidaNor;
using Ninject;

namespace De.Lantavo.Server.Logic
{
    public class LantavoFileRoutingManagerOffline : ILantavoFileRoutingManager
    {
        private readonly ILantavoCallbackManager _callbackManager;
        private readonly ILantavoFilePoolManager _filePoolManager;
        private readonly ILantavoFileDetailManagerOffline _fileDetailManagerOffline;
        private readonly ILantavoJobManager _jobManager;
        private readonly ILantavoImagePresetManager _imagePresetManager;
        private readonly ILantavoFontPresetManager _fontPresetManager;
        /// <summary>
        /// Pending downloads keyed by mailbox request id. RequestDownload fills it from Task.Run
        /// tasks, and the DownloadFinished handler empties it, so adds and removes can overlap.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoFileInteractionCard> _interactionCardCatalog;

        /// <summary>
        /// Supplies copy requests, server paths, file names and extensions, and the
        /// DownloadFinished event this class subscribes to in its constructor.
        /// </summary>
        protected IMidaNorManager MailboxManager { get; }

        /// <summary>
        /// Rejects any null dependency with ArgumentNullException, then subscribes to download
        /// completion and creates the empty catalog of pending cards.
        /// </summary>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoFileRoutingManagerOffline(ILantavoCallbackManager callbackManager, IMidaNorManager mailboxManager,
            ILantavoFilePoolManager filePoolManager, ILantavoFileDetailManagerOffline fileDetailManagerOffline,
            ILantavoJobManager jobManager, ILantavoImagePresetManager imagePresetManager,
            ILantavoFontPresetManager fontPresetManager)
        {
            if (callbackManager == null) { throw new ArgumentNullException(nameof(callbackManager)); }
            if (mailboxManager == null) { throw new ArgumentNullException(nameof(mailboxManager)); }
            if (filePoolManager == null) { throw new ArgumentNullException(nameof(filePoolManager)); }
            if (fileDetailManagerOffline == null) { throw new ArgumentNullException(nameof(fileDetailManagerOffline)); }
            if (jobManager == null) { throw new ArgumentNullException(nameof(jobManager)); }
            if (imagePresetManager == null) { throw new ArgumentNullException(nameof(imagePresetManager)); }
            if (fontPresetManager == null) { throw new ArgumentNullException(nameof(fontPresetManager)); }

            _callbackManager = callbackManager;
            MailboxManager = mailboxManager;
            _filePoolManager = filePoolManager;
            _fileDetailManagerOffline = fileDetailManagerOffline;
            _jobManager = jobManager;
            _imagePresetManager = imagePresetManager;
            _fontPresetManager = fontPresetManager;

            MailboxManager.DownloadFinished += MailboxManager_DownloadFinished;
            _interactionCardCatalog = new ConcurrentDictionary<Guid, LantavoFileInteractionCard>();
        }

        /// <summary>
        /// Any ArgumentException from dispatch, including ArgumentNullException and the handlers'
        /// template or file-name checks, is rethrown as one naming interactionCard, with the
        /// original as inner exception. An unknown category is traced as an error, not thrown.
        /// </summary>
        [LantavoTraceEntryExit]
        public void HandleInitiateFileInteraction(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }

            bool isHandled;

            try
            {
                isHandled = DoHandleInitiateFileInteraction(interactionCard);
            }
            catch (ArgumentException ae)
            {
                throw new ArgumentException($"Data exception: {ae.MessageAndType()}", nameof(interactionCard), ae);
            }

            if (!isHandled) { LantavoTracer.TraceError($"unhandled {nameof(LantavoInteractionCategory)}: '{interactionCard.InteractionCategory}'"); }
        }

        /// <summary>
        /// Maps a category to its start handler and returns false for any other category;
        /// subclasses can override it to add categories. AddFileInExtendedFileSizeDetectionInClient
        /// starts no download here, so it has no case in DoMailboxManagerDownloadFinished.
        /// </summary>
        protected virtual bool DoHandleInitiateFileInteraction(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }

            switch (interactionCard.InteractionCategory)
            {
                case LantavoInteractionCategory.AddFileInExtendedFileSizeDetectionInClient:
                    HandleExtendedFileSizeDetectionInClient(interactionCard);
                    return true;

                case LantavoInteractionCategory.AddOrUpdateImageStamp:
                    HandleStampImage(interactionCard);
                    return true;

                case LantavoInteractionCategory.AddOrUpdateFontStamp:
                    HandleStampFont(interactionCard);
                    return true;

                case LantavoInteractionCategory.AddFileWithoutFileSizeDetection:
                    HandleFileForAddWithoutSizeDetection(interactionCard);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Completion counterpart of DoHandleInitiateFileInteraction, called from the
        /// DownloadFinished handler with the download's target path. Returning false makes that
        /// handler trace the category as unhandled.
        /// </summary>
        protected virtual bool DoMailboxManagerDownloadFinished(bool successful, LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }

            switch (interactionCard.InteractionCategory)
            {
                case LantavoInteractionCategory.AddOrUpdateImageStamp:
                    FinishStampImage(successful, interactionCard, filePath);
                    return true;

                case LantavoInteractionCategory.AddOrUpdateFontStamp:
                    FinishStampFont(successful, interactionCard, filePath);
                    return true;

                case LantavoInteractionCategory.AddFileWithoutFileSizeDetection:
                    FinishFileForAddWithoutSizeDetection(successful, interactionCard, filePath);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a Copy request from the card's source file to a new file info for the target
        /// path. It then sends the request on behalf of the card's client, interaction and custom
        /// ids.
        /// </summary>
        protected void RequestDownload(LantavoFileInteractionCard interactionCard, string targetFileFullPath)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }
            if (targetFileFullPath == null) { throw new ArgumentNullException(nameof(targetFileFullPath)); }

            ILantavoFileInfoBasic sourceFileInfoBasic = interactionCard.FileInfoBasic;
            ILantavoFileInfoBasic targetFileInfoBasic = new LantavoFileInfoBasic(targetFileFullPath);
            MidaNorRequest mailboxRequest = new MidaNorRequest(MidaNorRequestType.Copy, sourceFileInfoBasic, targetFileInfoBasic);

            // The card is stored before the request is sent, so that a completion event for this
            // id can find it. A duplicate id is traced, and in that case no request is sent.
            if (!_interactionCardCatalog.TryAdd(mailboxRequest.RequestId, interactionCard))
            {
                LantavoTracer.TraceThisCannotHappen($"duplicate InteractionCard for {nameof(MidaNorRequest.RequestId)} {mailboxRequest.RequestId}");
                return;
            }

            MailboxManager.MailboxRequest(mailboxRequest, interactionCard.ClientId, interactionCard.InteractionId, interactionCard.CustomId);
        }

        /// <summary>
        /// Shared start step for adding a file to a job. The body runs in a Task.Run task, so
        /// TemplateId must already be checked by the caller, as
        /// HandleFileForAddWithoutSizeDetection does.
        /// </summary>
        protected void DoHandleFileForAdd(LantavoFileInteractionCard interactionCard)
        {
            Task.Run(() =>
            {
                // The client is told about the new job file, whose HashCode is the source
                // fingerprint, before its content is located.
                LantavoJobFile jobFile = _jobManager.ConstructNewJobFile(null, interactionCard.FileInfoBasic.DisplayFullPath, interactionCard.TemplateId.Value);
                jobFile.HashCode = interactionCard.FileInfoBasic.Fingerprint;
                _callbackManager.Execute(interactionCard.ClientId, service => service.ServiceCallbackHandleJobFileConstructed(interactionCard.InteractionId, interactionCard.CustomId, jobFile));

                string filePath = null;

                filePath = MailboxManager.GetServerFullPath(interactionCard.FileInfoBasic);
                // When the mailbox manager already reports a server path and MailboxId is not 5,
                // no copy is made. The client gets a reply with false, and the add finishes at
                // once with that path.
                if (filePath != null && interactionCard.FileInfoBasic.MailboxId != 5)
                {
                    _callbackManager.Execute(interactionCard.ClientId, service => service.ServiceCallbackProcessFileInteractionReply(interactionCard.InteractionId, interactionCard.CustomId, false));
                    DoFinishFileForAdd(true, interactionCard, filePath);
                    return;
                }

                // Otherwise the pooled copy is named after the fingerprint plus the mailbox
                // extension. Files with the same fingerprint and extension therefore map to the
                // same pool path.
                var fileName = interactionCard.FileInfoBasic.Fingerprint + MailboxManager.GetExtension(interactionCard.FileInfoBasic);
                filePath = _filePoolManager.CombinePathWithFileName(fileName);
                // Size detection is requested for the pool path before the download starts, and
                // only for this category. Other callers of this method get the download alone.
                if (interactionCard.InteractionCategory == LantavoInteractionCategory.AddFileWithoutFileSizeDetection)
                {
                    _fileDetailManagerOffline.RequestClientFileSizeDetection(interactionCard, filePath);
                }
                RequestDownload(interactionCard, filePath);
            }).WaitNot("DoHandleFileForAdd");
        }

        /// <summary>
        /// Both the immediate path and the download completion path end here, handing the outcome
        /// to the file detail manager.
        /// </summary>
        [LantavoTraceEntryExit]
        protected void DoFinishFileForAdd(bool successful, LantavoFileInteractionCard interactionCard, string filePath)
        {
            _fileDetailManagerOffline.DownloadComplete(interactionCard, filePath, successful);
        }

        /// <summary>
        /// Requires TemplateId because DoHandleFileForAdd reads TemplateId.Value inside its task,
        /// where this check could no longer reach the caller.
        /// </summary>
        [LantavoTraceEntryExit]
        private void HandleFileForAddWithoutSizeDetection(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }
            if (interactionCard.TemplateId == null) { throw new ArgumentException("The ID of the template must not be null.", nameof(interactionCard)); }

            // The switch calls this method only for this category, so this branch is reached only
            // if that dispatch changes. It traces the mismatch and does nothing else.
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.AddFileWithoutFileSizeDetection)
            {
                LantavoTracer.TraceThisCannotHappen($"{nameof(LantavoFileInteractionCard.InteractionCategory)} is '{interactionCard.InteractionCategory}' instead of '{LantavoInteractionCategory.AddFileWithoutFileSizeDetection}'.");
                return;
            }

            DoHandleFileForAdd(interactionCard);
        }

        /// <summary>
        /// Completion of the add without size detection. The template check mirrors the one in the
        /// start step.
        /// </summary>
        [LantavoTraceEntryExit]
        private void FinishFileForAddWithoutSizeDetection(bool successful, LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }
            if (interactionCard.TemplateId == null) { throw new ArgumentException("The ID of the template must not be null.", nameof(interactionCard)); }

            DoFinishFileForAdd(successful, interactionCard, filePath);
        }

        /// <summary>
        /// Asks the client side to detect the file size using the card's own full path. Unlike the
        /// add path, it creates no job file and starts no download.
        /// </summary>
        [LantavoTraceEntryExit]
        private void HandleExtendedFileSizeDetectionInClient(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }
            if (interactionCard.TemplateId == null) { throw new ArgumentException("The ID of the template must not be null.", nameof(interactionCard)); }

            if (interactionCard.InteractionCategory != LantavoInteractionCategory.AddFileInExtendedFileSizeDetectionInClient)
            {
                LantavoTracer.TraceThisCannotHappen($"{nameof(LantavoFileInteractionCard.InteractionCategory)} is '{interactionCard.InteractionCategory}' instead of '{LantavoInteractionCategory.AddFileInExtendedFileSizeDetectionInClient}'.");
                return;
            }
            _fileDetailManagerOffline.RequestClientFileSizeDetection(interactionCard, interactionCard.FileInfoBasic.FullPath);
        }

        /// <summary>
        /// Validation runs synchronously, so its exceptions reach HandleInitiateFileInteraction;
        /// only path building and the download request run in the task. The image is copied into
        /// the image preset location under the file name the mailbox manager reports.
        /// </summary>
        [LantavoTraceEntryExit]
        private void HandleStampImage(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }

            string fileName = MailboxManager.GetFileName(interactionCard.FileInfoBasic);
            if (String.IsNullOrEmpty(fileName)) { throw new ArgumentException("The basic file information must contain a file name.", nameof(interactionCard)); }

            if (interactionCard.InteractionCategory != LantavoInteractionCategory.AddOrUpdateImageStamp)
            {
                LantavoTracer.TraceThisCannotHappen($"{nameof(LantavoFileInteractionCard.InteractionCategory)} is '{interactionCard.InteractionCategory}' instead of '{LantavoInteractionCategory.AddOrUpdateImageStamp}'.");
                return;
            }

            Task.Run(() =>
            {
                string filePath = _imagePresetManager.CombinePathWithFileName(fileName);
                RequestDownload(interactionCard, filePath);
            }).WaitNot("HandleStampImage");
        }

        /// <summary>
        /// AddImageEntry is called only when the download succeeded, because &amp;&amp;
        /// short-circuits, so a failed download registers nothing.
        /// </summary>
        [LantavoTraceEntryExit]
        private void FinishStampImage(bool successful, LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }

            if (interactionCard.InteractionCategory != LantavoInteractionCategory.AddOrUpdateImageStamp)
            {
                LantavoTracer.TraceThisCannotHappen($"{nameof(LantavoFileInteractionCard.InteractionCategory)} is '{interactionCard.InteractionCategory}' instead of '{LantavoInteractionCategory.AddOrUpdateImageStamp}'.");
                return;
            }

            bool isAdd = successful && _imagePresetManager.AddImageEntry(filePath);
        }

        /// <summary>
        /// Follows the same flow as HandleStampImage, with the font preset location as the target.
        /// </summary>
        [LantavoTraceEntryExit]
        private void HandleStampFont(LantavoFileInteractionCard interactionCard)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }

            string fileName = MailboxManager.GetFileName(interactionCard.FileInfoBasic);
            if (String.IsNullOrEmpty(fileName)) { throw new ArgumentException("The basic file information must contain a file name.", nameof(interactionCard)); }

            if (interactionCard.InteractionCategory != LantavoInteractionCategory.AddOrUpdateFontStamp)
            {
                LantavoTracer.TraceThisCannotHappen($"{nameof(LantavoFileInteractionCard.InteractionCategory)} is '{interactionCard.InteractionCategory}' instead of '{LantavoInteractionCategory.AddOrUpdateFontStamp}'.");
                return;
            }

            Task.Run(() =>
            {
                string filePath = _fontPresetManager.CombinePathWithFileName(fileName);
                RequestDownload(interactionCard, filePath);
            }).WaitNot("HandleStampFont");
        }

        /// <summary>
        /// AddFontEntry runs only after a successful download, so a failed one registers no font.
        /// </summary>
        [LantavoTraceEntryExit]
        private void FinishStampFont(bool successful, LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (interactionCard == null) { throw new ArgumentNullException(nameof(interactionCard)); }

            if (interactionCard.InteractionCategory != LantavoInteractionCategory.AddOrUpdateFontStamp)
            {
                LantavoTracer.TraceThisCannotHappen($"{nameof(LantavoFileInteractionCard.InteractionCategory)} is '{interactionCard.InteractionCategory}' instead of '{LantavoInteractionCategory.AddOrUpdateFontStamp}'.");
                return;
            }

            bool isAdd = successful && _fontPresetManager.AddFontEntry(filePath);
        }

        /// <summary>
        /// Runs on whichever thread raises DownloadFinished. Every exception is caught and traced,
        /// so none propagates back to the raiser of the event.
        /// </summary>
        [LantavoTraceEntryExit]
        void MailboxManager_DownloadFinished(object sender, LantavoDownloadFinishedEventArgs e)
        {
            try
            {
                if (e?.Request == null)
                {
                    LantavoTracer.TraceError($"invalid {nameof(LantavoDownloadFinishedEventArgs)}");
                    return;
                }

                // TryRemove ensures each request id is finished at most once. An id with no stored
                // card is traced and ignored.
                if (!_interactionCardCatalog.TryRemove(e.Request.RequestId, out LantavoFileInteractionCard interactionCard) || interactionCard == null)
                {
                    LantavoTracer.TraceThisCannotHappen($"no InteractionCard for {nameof(MidaNorRequest.RequestId)} {e.Request.RequestId}");
                    return;
                }

                // A failed download is only logged at debug level here; the finish step still
                // runs, with successful set to false.
                if (!e.Successful) { LantavoTracer.TraceDebug("Download failed for {0} [MailboxId={1}]", interactionCard.FileInfoBasic.FullPath, interactionCard.FileInfoBasic.MailboxId); }

                // The finish step receives the target path recorded in the request, which is the
                // path chosen when RequestDownload was called.
                if (!DoMailboxManagerDownloadFinished(e.Successful, interactionCard, e.Request.TargetMailboxObject.FullPath)) { LantavoTracer.TraceError($"unhandled {nameof(LantavoInteractionCategory)}: '{interactionCard.InteractionCategory}'"); }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }
    }
}
