/*
 * Drives file size detection on the server. Download completions are routed by interaction
 * category either to a graphics engine size-detect command or to an error path that builds an
 * invalid file detail instead. Detection cards, looked up by interaction ID through inherited
 * helpers, carry state between the enqueue and the engine's init, page and finished callbacks;
 * those callbacks are handed over inside the command parameter and forwarded to inherited
 * handlers. The constructor subscribes to the command manager's finished and error events, whose
 * handlers copy the engine log into a debug folder and, on error, run the invalid-detail path.
 * Cancellation splits cards into those dropped from the command queue and those whose cancel is
 * sent to the client, and Dispose unsubscribes both events, after which the public operations
 * throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using Ninject;

namespace De.Lantavo.Server
{
    public class LantavoFileDetailManager : LantavoFileDetailManagerOffline, ILantavoFileDetailManager
    {
        #region Members

        /// <summary>
        /// Holds the associated instance of <see cref="LantavoGraphicsCoreCommandManager"/>.
        /// </summary>
        private readonly ILantavoGraphicsCoreCommandManager _graphicsCoreCommandManager;

        #endregion

        #region Constructors

        /// <summary>
        /// The null check runs before any subscription, so a missing command manager fails
        /// construction instead of failing on the event hookup; the other three managers are
        /// checked, if at all, by the base constructor.
        /// </summary>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoFileDetailManager(ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager, ILantavoJobManager jobManager, ILantavoCallbackManager callbackManager, ILantavoSettingManager settingManager)
            : base(jobManager, callbackManager, settingManager)
        {
            if (graphicsCoreCommandManager == null)
            {
                throw new ArgumentNullException("graphicsCoreCommandManager");
            }

            _graphicsCoreCommandManager = graphicsCoreCommandManager;
            // Both handlers ignore command parameters that are not
            // LantavoGffCommandParameterSizeDetect, so other command types flowing through the
            // same manager are left alone.
            _graphicsCoreCommandManager.ExecutingCommandFinished += GraphicsCoreCommandManager_ExecutingCommandFinished;
            _graphicsCoreCommandManager.ExecutingCommandError += GraphicsCoreCommandManager_ExecutingCommandError;
        }

        #endregion

        #region Operations

        /// <summary>
        /// Requires a live instance, a card and a template ID. For AddFileAsTemplate the master
        /// file detail must already be known to the job manager under the card's fingerprint,
        /// otherwise a KeyNotFoundException is thrown. AddFileAsFirstTemplate needs no master, and
        /// any other category is traced and returns without creating a card.
        /// </summary>
        [LantavoTraceEntryExit]
        public void StartAsynchronousFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            if (!interactionCard.TemplateId.HasValue)
            {
                throw new ArgumentException("The ID of the template must not be null.", "interactionCard");
            }

            LantavoFileDetail masterFileInfo = null;
            // The master detail stays null for a first template, and AddDetectionCard receives it
            // as such.
            switch (interactionCard.InteractionCategory)
            {
                case LantavoInteractionCategory.AddFileAsTemplate:
                    masterFileInfo = JobManager.RetrieveFileDetailByFingerprint(interactionCard.FileInfoBasic.Fingerprint);
                    if (masterFileInfo == null)
                    {
                        throw new KeyNotFoundException(LantavoNewToolsPortable.ExceptionFormat("Unknown FileFingerprint '{0}'", interactionCard.FileInfoBasic.Fingerprint));
                    }
                    break;
                case LantavoInteractionCategory.AddFileAsFirstTemplate:
                    break;
                default:
                    LantavoTracer.TraceError("unhandled {0}: '{1}'", typeof(LantavoInteractionCategory).Name, interactionCard.InteractionCategory);
                    return;
            }

            // The error variant passes true for this last argument. A null result is treated as a
            // card already existing for this interaction ID, and the call returns without
            // enqueuing a second command.
            var detectionCard = AddDetectionCard(interactionCard, filePath, masterFileInfo, false);
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("duplicate DetectionCard for InteractionId {0}", interactionCard.InteractionId);
                return;
            }

            // The card's download state is updated before the command is enqueued, so it is set
            // before any engine callback for this card can arrive.
            detectionCard.DownloadComplete();

            // The boolean is true only for AddFileAsTemplate, so a first template gets false. The
            // interaction ID becomes the command tag. It is the only link back to the card: the
            // callbacks cast eventArgs.Tag to Guid, and cancellation matches queued commands by
            // this tag.
            var commandParameter = new LantavoGffCommandParameterSizeDetect(
                LantavoGffCommandPriority.Normal,
                detectionCard.InputFilePath,
                (detectionCard.InteractionCategory == LantavoInteractionCategory.AddFileAsTemplate),
                detectionCard.DetectColor,
                detectionCard.InteractionId,
                GraphicsCoreInstance_SizeDetectFileInit,
                GraphicsCoreInstance_SizeDetectFileFinished,
                GraphicsCoreInstance_SizeDetectPageFinished);
            LantavoTracer.TraceInfo("Enqueuing file detail detection for file '{0}'.", commandParameter.InputFile);
            // From here on, results come back only through the three callbacks and the command
            // manager's finished and error events.
            _graphicsCoreCommandManager.AddCommandFromParameter(commandParameter);
        }

        /// <summary>
        /// Same preconditions as the normal path, but the category is not checked, no master is
        /// looked up and no engine command is created. Instead the invalid-detail error handling
        /// runs on a thread-pool task, so the client receives the same init and finished
        /// notifications as after an engine failure.
        /// </summary>
        [LantavoTraceEntryExit]
        public void StartAsynchronousErrorFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            if (!interactionCard.TemplateId.HasValue)
            {
                throw new ArgumentException("The ID of the template must not be null.", "interactionCard");
            }

            var detectionCard = AddDetectionCard(interactionCard, filePath, null, true);
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("duplicate DetectionCard for InteractionId {0}", interactionCard.InteractionId);
                return;
            }

            detectionCard.DownloadComplete();

            // Only the interaction ID is passed, and the card is looked up again inside the task;
            // if it has been removed in the meantime, the handler traces and returns.
            Task.Run(() => HandleFileSizeDetectionError(detectionCard.InteractionId)).WaitNot("HandleFileSizeDetectionError");
        }

        /// <summary>
        /// Only AddFileAsFirstTemplate leads to size detection here, chosen by the success flag.
        /// AddWithoutSizeDetection goes to the inherited handler by interaction ID, and every other
        /// category, AddFileAsTemplate included, is traced and otherwise ignored.
        /// </summary>
        [LantavoTraceEntryExit]
        public override void DownloadComplete(LantavoFileInteractionCard interactionCard, string filePath, bool successful)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (interactionCard == null)
            {
                throw new ArgumentNullException("interactionCard");
            }

            switch (interactionCard.InteractionCategory)
            {
                case LantavoInteractionCategory.AddFileAsFirstTemplate:
                    if (successful)
                    {
                        // Both branches below use the same category, which passes the template ID
                        // check only if the card already has one.
                        StartAsynchronousFileSizeDetection(interactionCard, filePath);
                    }
                    else
                    {
                        // A failed download still creates a detection card and completes it with
                        // an invalid file type, so the client is not left waiting.
                        StartAsynchronousErrorFileSizeDetection(interactionCard, filePath);
                    }
                    break;
                case LantavoInteractionCategory.AddWithoutSizeDetection:
                    DownloadCompleteFileForAddWithoutSizeDetection(interactionCard.InteractionId);
                    break;
                default:
                    LantavoTracer.TraceThisCannotHappen("InteractionCategory is '{0}' instead of '{1}' or '{2}'.", interactionCard.InteractionCategory, LantavoInteractionCategory.AddFileAsFirstTemplate, LantavoInteractionCategory.AddWithoutSizeDetection);
                    break;
            }
        }

        /// <summary>
        /// Returns the detail from an active detection card when it has one; otherwise it asks the
        /// job manager, which can return null, as the template branch above checks.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoFileDetail GetFileDetailByFingerprint(string fileFingerprint)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            LantavoFileDetail resultFileInformation;
            // the database may contain the FileDetail before whole process is finished
            // try to get it from the detection card and fetch it from the DB if not contained
            var detectionCard = GetDetectionCard(fileFingerprint);
            // A card that exists but has no FileDetail yet falls through to the database lookup.
            if (detectionCard != null && detectionCard.FileDetail != null)
            {
                resultFileInformation = detectionCard.FileDetail;
            }
            else
            {
                resultFileInformation = JobManager.RetrieveFileDetailByFingerprint(fileFingerprint);
            }
            return resultFileInformation;
        }

        /// <summary>
        /// An empty sequence does nothing. The fingerprints are enumerated more than once (Any,
        /// Count and the card lookup), so a one-shot sequence would be consumed early. Cards in
        /// neither category group below are marked canceled but otherwise left in place.
        /// </summary>
        public void CancelFileSizeDetections(IEnumerable<string> fileFingerprints)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            if (fileFingerprints == null)
            {
                throw new ArgumentNullException("fileFingerprints");
            }

            if (fileFingerprints.Any())
            {
                // go through cancel process
                // #1 - mark all detection cards as canceled
                // #2 - find the cards to cancel, reset them
                // #3 - remove command for the cards to cancel from command queue for server cancel
                // #4 - send a specialized cancel call to the client with remaining detection cards for client cancel
                LantavoTracer.TraceInfo("Canceling {0} size detections", fileFingerprints.Count());
                // The result must support Remove, because server-side cards are taken out of it
                // below so that they are not also reported to the client.
                var detectionCards = GetDetectionCardsByFileInfo(fileFingerprints);

                // Marking happens for every matched card before the split, so cards of all
                // categories end up canceled.
                foreach (var detectionCard in detectionCards)
                {
                    // #1 mark detection as canceled
                    detectionCard.SizeDetectCanceled();
                }

                // ToList takes a snapshot; without it, the Where would be re-enumerated lazily
                // while the loop below removes items from detectionCards.
                var detectionCardsToCancelInServer =
                    detectionCards.Where(x =>
                        x.InteractionCategory == LantavoInteractionCategory.AddFileAsTemplate ||
                        x.InteractionCategory == LantavoInteractionCategory.AddFileAsFirstTemplate).ToList();
                // #2 server cancel
                if (detectionCardsToCancelInServer.Any())
                {
                    // Clears queued commands whose tag equals one of the cards' interaction IDs;
                    // the IDs are boxed to object so that Contains compares them with the object
                    // tags by value. Commands no longer in the queue are not counted, so the trace
                    // can report fewer than the card count, yet every one of these cards is still
                    // removed.
                    var commandsCleared = _graphicsCoreCommandManager.ClearAllCommands(x => detectionCardsToCancelInServer.Select(card => (object)card.InteractionId).Contains(x.CommandParameter.Tag));
                    LantavoTracer.TraceInfo("Removed {0} out of {1} size detections from command manager queue", commandsCleared, detectionCardsToCancelInServer.Count);

                    // remove cancelled detection cards
                    foreach (var detectionCardToCancelInServer in detectionCardsToCancelInServer)
                    {
                        // #2.1 remove all server cards
                        RemoveDetectionCard(detectionCardToCancelInServer.InteractionId);
                        // #2.2 don't report them to the client 
                        detectionCards.Remove(detectionCardToCancelInServer);
                    }
                }

                // The server-side cards were already removed from detectionCards, so only the two
                // client categories are collected here.
                var detectionCardsToCancelInClient =
                    detectionCards.Where(x =>
                        x.InteractionCategory == LantavoInteractionCategory.AddFileWithoutSizeDetection ||
                        x.InteractionCategory == LantavoInteractionCategory.AddWithoutSizeDetection).ToList();
                // #4 - client cancel
                if (detectionCardsToCancelInClient.Any())
                {
                    // The whole batch of interaction IDs is sent in one callback, addressed to the
                    // ClientId of the first card in the list.
                    LantavoTracer.TraceInfo("Requesting cancel of file size detection in client for {0} files", detectionCardsToCancelInClient.Count);
                    ((ILantavoCallbackManager<ILantavoServiceCallback>)CallbackManager).Execute(
                        detectionCardsToCancelInClient.First().ClientId,
                        service => service.ServiceCallbackCancelFileDetailDetection(detectionCardsToCancelInClient.Select(x => x.InteractionId))
                    );
                }
            }
        }

        /// <summary>
        /// Moves the engine log into the configured debug folder as "SizeDetect &lt;input file
        /// name&gt;.txt" and returns that path. It returns an empty string when either the log path
        /// or the debug path is empty. IO and access errors on the move are swallowed, and the
        /// target path is still returned. Directory creation and deletion are outside the try, so
        /// their exceptions reach the caller.
        /// </summary>
        [LantavoTraceEntryExit]
        private string StoreGffLogFile(string logFile, string inputFileName)
        {
            var debugPath = SettingManager.ServerSetting.GraphicsEngineDebugPath;
            var targetPath = string.Empty;
            if (!string.IsNullOrEmpty(logFile) & !string.IsNullOrEmpty(debugPath))
            {
                if (File.Exists(logFile))
                {
                    if (!Directory.Exists(debugPath))
                    {
                        Directory.CreateDirectory(debugPath);
                    }
                    // Only the file name of the input is used. For example, an input of
                    // C:\in\a.pdf gives "SizeDetect a.pdf.txt" in the debug folder.
                    targetPath = Path.Combine(debugPath, "SizeDetect " + Path.GetFileName(inputFileName) + ".txt");
                    if (File.Exists(targetPath))
                    {
                        // File.Move throws if the destination exists, so an earlier log for an
                        // input with the same file name is replaced.
                        File.Delete(targetPath);
                    }
                    try
                    {
                        File.Move(logFile, targetPath);
                    }
                    catch (IOException)
                    {
                        // go on
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // go on
                    }
                }
                else
                {
                    LantavoTracer.TraceThisCannotHappen("Gff log file {0} not found", logFile);
                }
            }

            return targetPath;
        }

        /// <summary>
        /// Shared by the download-error task and the engine error event. It applies a detail of
        /// type Invalid to the card, sends the client whichever of the init and finished
        /// notifications the engine has not already triggered, and then tries to remove the card.
        /// </summary>
        private void HandleFileSizeDetectionError(Guid interactionId)
        {
            var detectionCard = GetDetectionCard(interactionId);
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("no DetectionCard for InteractionId {0}", interactionId);
                return;
            }

            var dummyFileDetail = new LantavoFileDetail
            {
                FileType = LantavoFileType.Invalid
            };
            detectionCard.AdjustFileDetailData(dummyFileDetail, true);
            if (!detectionCard.IsSizeDetectInitReceived)
            {
                // if init is recieved the following will also happen in HandleFileDetailInit
                NotifyClientFileDetailInit(detectionCard);
            }

            if (!detectionCard.IsSizeDetectFinishedReceived)
            {
                // if finish is recieved the following will also happen in HandleFileDetailDone
                NotifyClientFileDetailFinished(detectionCard);
                // The card is marked only after notifying, so a second error for the same card
                // finds the flag set and does not send finished twice.
                detectionCard.SizeDetectFinishedReceived();
            }

            TryRemoveDetectionCard(detectionCard);
        }

        /// <summary>
        /// The tag must be a Guid interaction ID. Error handling runs before the log is stored, so
        /// the client is notified even if storing the log throws.
        /// </summary>
        [LantavoTraceEntryExit]
        private void HandleFileDetailExecutingError(LantavoGffCommandParameterSizeDetect commandParameterSizeDetect)
        {
            if (commandParameterSizeDetect == null || !(commandParameterSizeDetect.Tag is Guid))
            {
                LantavoTracer.TraceError("invalid {0}", typeof(LantavoGffCommandParameterSizeDetect).Name);
                return;
            }
            HandleFileSizeDetectionError((Guid)commandParameterSizeDetect.Tag);

            // store graphics engine log file to get more informations
            StoreGffLogFile(commandParameterSizeDetect.LogFile, commandParameterSizeDetect.InputFile);
        }

        /// <summary>
        /// Only the log file is stored here, since the detection results themselves arrive through
        /// the callbacks passed in the command parameter.
        /// </summary>
        [LantavoTraceEntryExit]
        private void HandleFileDetailExecutingFinished(LantavoGffCommandParameterSizeDetect commandParameterSizeDetect)
        {
            if (commandParameterSizeDetect == null)
            {
                LantavoTracer.TraceError("invalid {0}", typeof(LantavoGffCommandParameterSizeDetect).Name);
                return;
            }
            // store graphics engine log file to get more informations
            StoreGffLogFile(commandParameterSizeDetect.LogFile, commandParameterSizeDetect.InputFile);
        }

        /// <summary>
        /// Handles execution finished events sent by graphics engine to notify when a file size detection is done.
        /// </summary>
        /// <param name="sender">Caller of this method.</param>
        /// <param name="eventArgs">Event data.</param>
        [LantavoTraceEntryExit]
        private void GraphicsCoreCommandManager_ExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs eventArgs)
        {
            // someone catch possible exception
            try
            {
                // Unlike the public operations, a disposed instance only traces at debug level and
                // ignores the event instead of throwing.
                if (Disposed)
                {
                    LantavoTracer.TraceDebug(new ObjectDisposedException(GetType().FullName).MessageAndType());
                    return;
                }

                var commandParameter = eventArgs?.CommandParameter;
                if (commandParameter == null)
                {
                    LantavoTracer.TraceThisCannotHappen("There's an result that cannot be forwarded. Can this happen?");
                    return;
                }

                // Results of other command types pass through without any handling.
                var commandParameterSizeDetect = commandParameter as LantavoGffCommandParameterSizeDetect;
                if (commandParameterSizeDetect != null)
                {
                    HandleFileDetailExecutingFinished(commandParameterSizeDetect);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return;
            }
        }

        /// <summary>
        /// Handles execution error events sent by graphics engine to notify when a file size detection has failed.
        /// </summary>
        /// <param name="sender">Caller of this method.</param>
        /// <param name="eventArgs">Event data.</param>
        [LantavoTraceEntryExit]
        private void GraphicsCoreCommandManager_ExecutingCommandError(object sender, LantavoExecutingCommandEventArgs eventArgs)
        {
            // someone catch possible exception
            try
            {
                // Same disposed handling as the finished handler, so late errors after Dispose are
                // ignored.
                if (Disposed)
                {
                    LantavoTracer.TraceDebug(new ObjectDisposedException(GetType().FullName).MessageAndType());
                    return;
                }

                var commandParameter = eventArgs?.CommandParameter;
                if (commandParameter == null)
                {
                    LantavoTracer.TraceThisCannotHappen("There's an error that cannot be forwarded. Can this happen?");
                    return;
                }

                // Only size-detect commands are handled; the tag check happens in
                // HandleFileDetailExecutingError.
                var commandParameterSizeDetect = commandParameter as LantavoGffCommandParameterSizeDetect;
                if (commandParameterSizeDetect != null)
                {
                    HandleFileDetailExecutingError(commandParameterSizeDetect);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return;
            }
        }

        /// <summary>
        /// Handles page detail done events sent by graphics engine.
        /// This method handles detection of <see cref="LantavoPageDetail"/>'s.
        /// </summary>
        /// <param name="sender">Caller of this method.</param>
        /// <param name="eventArgs">Event data containing the detection result.</param>
        [LantavoTraceEntryExit]
        private void GraphicsCoreInstance_SizeDetectPageFinished(object sender, LantavoPageDetailDetectEventArgs eventArgs)
        {
            // log exceptions - try catch to halt the thread/avoid termination with unhandled exceptions

            // someone catch possible exception
            try
            {
                // page detail can be null
                if (eventArgs?.PageDetail == null || !(eventArgs.Tag is Guid))
                {
                    LantavoTracer.TraceError("invalid {0}", typeof(LantavoPageDetailDetectEventArgs).Name);
                    return;
                }
                // The index locates the page within the file's page details for the inherited
                // handler.
                HandlePageDetailDone((Guid)eventArgs.Tag, eventArgs.PageDetail, eventArgs.IndexWithinPageDetails);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return;
            }
        }

        /// <summary>
        /// Handles file detail init events sent by graphics engine.
        /// This method handles detection of <see cref="LantavoFileDetail"/>'s.
        /// </summary>
        /// <param name="sender">Caller of this method.</param>
        /// <param name="eventArgs">Event data containing the detection result.</param>
        [LantavoTraceEntryExit]
        private void GraphicsCoreInstance_SizeDetectFileInit(object sender, LantavoFileDetailDetectEventArgs eventArgs)
        {
            // log exceptions - try catch to halt the thread/avoid termination with unhandled exceptions

            // someone catch possible exception
            try
            {
                // file detail can be null
                if (eventArgs?.FileDetail == null || !(eventArgs.Tag is Guid))
                {
                    LantavoTracer.TraceError("invalid {0}", typeof(LantavoFileDetailDetectEventArgs).Name);
                    return;
                }

                // After this, the card reports init as received, so the error path will not send
                // its own init notification.
                HandleFileDetailInit((Guid)eventArgs.Tag, eventArgs.FileDetail);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return;
            }
        }

        /// <summary>
        /// Handles file detail done events sent by graphics engine.
        /// This method handles detection of <see cref="LantavoFileDetail"/>'s.
        /// </summary>
        /// <param name="sender">Caller of this method.</param>
        /// <param name="eventArgs">Event data containing the detection result.</param>
        [LantavoTraceEntryExit]
        private void GraphicsCoreInstance_SizeDetectFileFinished(object sender, LantavoFileDetailDetectEventArgs eventArgs)
        {
            // log exceptions - try catch to halt the thread/avoid termination with unhandled exceptions

            // someone catch possible exception
            try
            {
                // file detail can be null
                if (eventArgs?.FileDetail == null || !(eventArgs.Tag is Guid))
                {
                    LantavoTracer.TraceError("invalid {0}", typeof(LantavoFileDetailDetectEventArgs).Name);
                    return;
                }
                
                // After this, the card reports finished as received, so the error path will not
                // send finished again.
                HandleFileDetailDone((Guid)eventArgs.Tag, eventArgs.FileDetail);
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                return;
            }
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Overrides the inherited flag, so the checks in the inherited members and in this class
        /// read the same property.
        /// </summary>
        protected override bool Disposed { get; set; }

        /// <summary>
        /// Calling it again has no effect once Disposed is set. Handlers are detached only when
        /// disposing is true, and the flag is set in both cases, so the public operations throw
        /// afterwards.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing && _graphicsCoreCommandManager != null)
                {
                    _graphicsCoreCommandManager.ExecutingCommandFinished -= GraphicsCoreCommandManager_ExecutingCommandFinished;
                    _graphicsCoreCommandManager.ExecutingCommandError -= GraphicsCoreCommandManager_ExecutingCommandError;
                }
                Disposed = true;
            }
        }

        [LantavoTraceEntryExit]
        public void Dispose()
        {
            // Passing true makes sure both command-manager handlers are removed before the flag is
            // set.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
