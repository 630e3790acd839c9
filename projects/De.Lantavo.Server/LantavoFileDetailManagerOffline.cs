/*
 * Tracks size detections that a client runs on files added while offline, and relays their
 * results. A request checks the interaction card, looks up an existing file detail by fingerprint
 * for the extended category, registers one detection card per InteractionId in a concurrent
 * catalog, and asks the client through a callback to start detecting. The client's init, per-page
 * and final reports become numbered subprocesses on that card. These steps merge the data into the
 * card's FileDetail, send job files or pages back to the client, and in the final step store the
 * detail through the job manager. A card leaves the catalog only after both the final report and
 * the download completion have arrived. Storing and every client send lock on the card's
 * FileDetail.PageDetails list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// This component manages the detection of file size for the Lantavo Server Service.
    /// </summary>
    /// <remarks>This component is thread safe.</remarks>
    public class LantavoFileDetailManagerOffline : ILantavoFileDetailManagerOffline
    {
        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoFileDetailManagerOffline(ILantavoJobManager jobManager,
            ILantavoCallbackManager callbackManager, ILantavoSettingManager settingManager)
        {
            // All three collaborators are required. Rejecting null here lets every later method
            // use them without checks.
            if (jobManager == null) throw new ArgumentNullException(nameof(jobManager));
            if (callbackManager == null) throw new ArgumentNullException(nameof(callbackManager));
            if (settingManager == null) throw new ArgumentNullException(nameof(settingManager));
            JobManager = jobManager;
            CallbackManager = callbackManager;
            SettingManager = settingManager;
        }
        #endregion


        #region Public and Protected Member Functions

        /// <see cref="ILantavoFileDetailManagerOffline.RequestClientFileSizeDetection"/>
        [LantavoTraceEntryExit]
        public void RequestClientFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath)
        {
            // A disposed instance is rejected before any argument is inspected.
            if (this.Disposed) throw new ObjectDisposedException(GetType().FullName);
            if (interactionCard == null) throw new ArgumentNullException(nameof(interactionCard));
            // The detection card constructor makes the same check. Doing it here makes the failure
            // happen before any file detail lookup or catalog change.
            if (interactionCard.TemplateId == null) throw new ArgumentException(@"The ID of the template must not be null.", nameof(interactionCard));
            // Only two categories are accepted. Any other category throws, and the message names
            // both allowed values.
            if (interactionCard.InteractionCategory != LantavoInteractionCategory.AddFileWithoutSizeDetection &&
                interactionCard.InteractionCategory != LantavoInteractionCategory.AddFileInExtendedFileSizeDetectionInClient)
                throw new ArgumentException(LantavoNewToolsPortable.ExceptionFormat(@"InteractionCategory is '{0}' instead of '{1}' or '{2}'.",
                    interactionCard.InteractionCategory,
                    LantavoInteractionCategory.AddFileWithoutSizeDetection,
                    LantavoInteractionCategory.AddFileInExtendedFileSizeDetectionInClient),
                    nameof(interactionCard));

            //this needs to be before the card is added to the _offlineDetectionCards
            LantavoFileDetail fileDetail = null; //if this is null, we have no fileDetail and need to create one
            // Only the extended category reuses an existing file detail.
            // AddFileWithoutSizeDetection leaves fileDetail null, so AddDetectionCard reads the
            // size from the file on disk.
            if (interactionCard.InteractionCategory == LantavoInteractionCategory.AddFileInExtendedFileSizeDetectionInClient)
            {
                // On an offline-with-print server type no lookup is made, fileDetail stays null,
                // and the card is built as if no detail existed.
                if (LantavoNewToolsPortable.IsOfflineWithPrint(SettingManager.ServerType)) //ignore FileDetails in monitored Version chain (OffLine PRINT Version chain)
                {
                    LantavoTracer.TraceWarning(@"Skipped FileDetail retrieval for FileFingerprint '{0}'. (FilePath: '{1}')",
                        interactionCard.FileInfoBasic.Fingerprint,
                        interactionCard.FileInfoBasic.FullPath);
                }
                else //retrieve FileDetail according to fingerprint in interactionCard
                {
                    // A fingerprint with no stored detail throws before any card is registered, so
                    // the catalog is left unchanged.
                    fileDetail = JobManager.RetrieveFileDetailByFingerprint(interactionCard.FileInfoBasic.Fingerprint);
                    if (fileDetail == null)
                        throw new KeyNotFoundException(LantavoNewToolsPortable.ExceptionFormat(@"Unknown FileFingerprint '{0}'. (FilePath: '{1}')",
                            interactionCard.FileInfoBasic.Fingerprint,
                            interactionCard.FileInfoBasic.FullPath));
                }
            }

            //create detection card as replacement type for interactionCard, which already exist on server
            var detectionCard = AddDetectionCard(interactionCard, filePath, fileDetail, false);
            // AddDetectionCard returns null when a card with this InteractionId is already
            // registered. The request is then dropped without calling the client.
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("duplicate DetectionCard for InteractionId {0}",
                    interactionCard.InteractionId);
                return;
            }

            //for offline size detection, the download is already complete
            if (interactionCard.InteractionCategory == LantavoInteractionCategory.AddFileInExtendedFileSizeDetectionInClient)
                detectionCard.DownloadComplete();

            LantavoTracer.TraceInfo(@"Requesting file size detection from client for '{0}'. InteractionCategory: {1}.",
                detectionCard.FileInfoBasic.DisplayName, interactionCard.InteractionCategory);
            // The fourth argument is true exactly for the extended category, the same case whose
            // card was just marked download-complete. DetectColor is passed through from the
            // interaction card.
            CallbackManager.Execute(detectionCard.ClientId, service =>
                service.ServiceCallbackRequestFileDetailDetection(detectionCard.InteractionId,
                    detectionCard.CustomId, LantavoFileInfoBasic.CreateFrom(detectionCard.FileInfoBasic),
                    interactionCard.InteractionCategory == LantavoInteractionCategory.AddFileInExtendedFileSizeDetectionInClient,
                    interactionCard.DetectColor));
        }

        /// <see cref="ILantavoFileDetailManagerOffline.DownloadComplete"/>
        [LantavoTraceEntryExit]
        public virtual void DownloadComplete(LantavoFileInteractionCard interactionCard, string filePath, bool successful)
        {
            if (this.Disposed) throw new ObjectDisposedException(GetType().FullName);
            if (interactionCard == null) throw new ArgumentNullException(nameof(interactionCard));

            // Only AddFileWithoutSizeDetection tracks a separate download here. The extended
            // category is marked complete when it is requested, so any other category is traced
            // and ignored.
            switch (interactionCard.InteractionCategory)
            {
                case LantavoInteractionCategory.AddFileWithoutSizeDetection:
                    DownloadCompleteFileForAddWithoutSizeDetection(interactionCard.InteractionId);
                    break;
                default:
                    LantavoTracer.TraceThisCannotHappen("InteractionCategory is '{0}' instead of '{1}'.",
                        interactionCard.InteractionCategory,
                        LantavoInteractionCategory.AddFileWithoutSizeDetection);
                    break;
            }
        }

        /// <see cref="ILantavoFileDetailManagerOffline.ClientFileDetailInit"/>
        [LantavoTraceEntryExit]
        public void ClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail)
        {
            if (this.Disposed) throw new ObjectDisposedException(GetType().FullName);
            // Each client callback delegates to its Handle method and finds the card by
            // interactionId alone.
            HandleFileDetailInit(interactionId, fileDetail);
        }

        /// <see cref="ILantavoFileDetailManagerOffline.ClientPageDetailDone"/>
        [LantavoTraceEntryExit]
        public void ClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
            if (this.Disposed) throw new ObjectDisposedException(GetType().FullName);
            HandlePageDetailDone(interactionId, pageDetail, indexWithinPageDetails);
        }

        /// <see cref="ILantavoFileDetailManagerOffline.ClientFileDetailDone"/>
        [LantavoTraceEntryExit]
        public void ClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail)
        {
            if (this.Disposed) throw new ObjectDisposedException(GetType().FullName);
            HandleFileDetailDone(interactionId, fileDetail);
        }
        #endregion


        #region Private and Protected Member Functions

        /// <summary>
        /// Builds and registers a card and takes the input file values from one of three sources.
        /// If a fileDetail is given, its stored names, size and timestamp are used. Otherwise,
        /// unless useDefaults is set, the size and write time are read from the file at filePath.
        /// Failing both, the placeholders -1 and the current time stay. Example: no fileDetail,
        /// useDefaults false and a 2048-byte file give InputFileSize 2048; a missing file leaves
        /// -1. Returns null on a duplicate InteractionId.
        /// </summary>
        protected LantavoFileDetailManagerDetectionCard AddDetectionCard(LantavoFileInteractionCard interactionCard, string filePath, LantavoFileDetail fileDetail, bool useDefaults)
        {
            if (interactionCard == null) throw new ArgumentNullException(nameof(interactionCard));

            //if the job file was given, use its entries
            var originalFilePath = interactionCard.FileInfoBasic.DisplayFullPath;
            var inputFilePath = filePath;
            // -1 marks an unknown size. AdjustFileDetailData copies size and timestamp only when
            // InputFileSize is above 0, so this value never overwrites a detail.
            var inputFileSize = (long)(-1);
            var inputFileLastModified = DateTime.Now;

            if (fileDetail != null)
            {
                originalFilePath = fileDetail.OriginalFileName;
                inputFilePath = fileDetail.FilePoolFileName;
                inputFileSize = fileDetail.FileSizeInBytes;
                inputFileLastModified = fileDetail.FilePoolFileLastModified;
            }
            //otherwise, if default values should be determined for the job file entries
            else if (!useDefaults)
            {
                // Any failure here, such as a null path for which FileInfo throws or a missing
                // file whose Length throws, keeps the placeholder values instead of failing the
                // request.
                try
                {
                    //retrieve default file metadata
                    var filePoolFileInfo = new FileInfo(inputFilePath);
                    inputFileSize = filePoolFileInfo.Length;
                    inputFileLastModified = filePoolFileInfo.LastWriteTime;

                }
                catch (Exception) { /*DevNote: Intentionally ignored.*/}
            }

            //create and add detection card
            var detectionCard = new LantavoFileDetailManagerDetectionCard(interactionCard, originalFilePath, inputFilePath, inputFileSize, inputFileLastModified, fileDetail,
                processSynchronizer =>
                {
                    // The completion callback handed to the synchronizer only traces an exception
                    // the synchronizer recorded, together with the order number of the subprocess
                    // that reported it. It always returns an already completed task.
                    if (processSynchronizer.ProcessException != null)
                    {
                        LantavoTracer.TraceException(processSynchronizer.ProcessException,
                            @"Reported by the process synchronizer for InteractionID '{0}' subprocess '{1}'.", interactionCard.InteractionId, processSynchronizer.ProcessExceptionOrderNumber);
                    }

                    return LantavoTaskExtensions.CreateCompletedTask();
                });
            // TryAdd is atomic, so when two requests race for one InteractionId only the first
            // card is kept. The losing card is never un-paused or returned.
            if (_detectionCardCatalog.TryAdd(detectionCard.InteractionId, detectionCard))
            {
                // Processing is released only after the card is in the catalog, so handlers that
                // find it through GetDetectionCard work on the registered instance.
                detectionCard.TrySetProcessPaused(false);
                return detectionCard;
            }
            return null;
        }

        /// <summary>
        /// Returns the removed card, or null if no card had this id.
        /// </summary>
        protected LantavoFileDetailManagerDetectionCard RemoveDetectionCard(Guid interactionId)
        {
            LantavoFileDetailManagerDetectionCard detectionCard;
            return _detectionCardCatalog.TryRemove(interactionId, out detectionCard) ? detectionCard : null;
        }

        /// <summary>
        /// Called both after download completion and after the final step. Because both flags are
        /// required, whichever of the two comes last removes the card. Example: the final step
        /// finishes first with IsDownloadComplete false, so the card stays; a later
        /// DownloadCompleteFileForAddWithoutSizeDetection sets the flag, calls here again and the
        /// card is removed.
        /// </summary>
        protected void TryRemoveDetectionCard(LantavoFileDetailManagerDetectionCard detectionCard)
        {
            if (detectionCard == null) throw new ArgumentNullException(nameof(detectionCard));

            //only remove card if whole size detection went through
            if (detectionCard.IsSizeDetectFinishedReceived && detectionCard.IsDownloadComplete)
            {
                var removedCard = RemoveDetectionCard(detectionCard.InteractionId);
                // Guards against another card having been registered under the same id in the
                // meantime. The id-based removal is reported, and this card is then not notified.
                if (removedCard == null || removedCard != detectionCard)
                {
                    LantavoTracer.TraceThisCannotHappen("wrong DetectionCard for InteractionId {0}",
                        detectionCard.InteractionId);
                    return;
                }

                // The finished notification runs on the thread pool and is handed to WaitNot, not
                // awaited here. A canceled card is removed silently.
                if (!detectionCard.IsCanceled)
                    Task.Run(() => NotifyClientFileDetailFinished(detectionCard)).WaitNot(@"NotifyClientFileDetailFinished");

                LantavoTracer.TraceDebug(@"Successfully removed detection card for interactionId {0}", detectionCard.InteractionId);
            }
        }

        /// <summary>
        /// Returns null when no card is registered under the id.
        /// </summary>
        protected LantavoFileDetailManagerDetectionCard GetDetectionCard(Guid interactionId)
        {
            LantavoFileDetailManagerDetectionCard detectionCard;
            return _detectionCardCatalog.TryGetValue(interactionId, out detectionCard) ? detectionCard : null;
        }

        /// <summary>
        /// Looks up by FileDetail.HashCode. No match gives null. SingleOrDefault throws
        /// InvalidOperationException when more than one card matches; that case is logged with the
        /// count and also gives null.
        /// </summary>
        protected LantavoFileDetailManagerDetectionCard GetDetectionCard(String fileFingerprint)
        {
            var detectionCards = GetDetectionCards(new[] { fileFingerprint });
            try
            {
                return detectionCards.SingleOrDefault();
            }
            catch (InvalidOperationException)
            {
                LantavoTracer.TraceError(@"{0} DetectionCards with FileFingerprint '{1}'", detectionCards.Count, fileFingerprint);
                return null;
            }
        }

        /// <summary>
        /// Cards without a FileDetail are skipped. AdjustFileDetailData sets HashCode from
        /// FileInfoBasic.Fingerprint, so this matches only cards whose detail has been loaded or
        /// adjusted. Contains is evaluated once per card, so a lazy sequence is re-enumerated each
        /// time.
        /// </summary>
        protected IList<LantavoFileDetailManagerDetectionCard> GetDetectionCards(IEnumerable<String> fileFingerprints)
        {
            return _detectionCardCatalog.Values
                .Where(c => (c.FileDetail != null && fileFingerprints.Contains(c.FileDetail.HashCode)))
                .ToList();
        }

        /// <summary>
        /// Unlike GetDetectionCards, this matches on the interaction card's fingerprint, so it also
        /// finds cards whose FileDetail is still null.
        /// </summary>
        protected IList<LantavoFileDetailManagerDetectionCard> GetDetectionCardsByFileInfo(IEnumerable<String> fileFingerprints)
        {
            return _detectionCardCatalog.Values.Where(c => fileFingerprints.Contains(c.FileInfoBasic.Fingerprint)).ToList();
        }


        /// <summary>
        /// A missing card is only logged, which covers a download report for an unknown or already
        /// removed interaction.
        /// </summary>
        protected void DownloadCompleteFileForAddWithoutSizeDetection(Guid interactionId)
        {
            var detectionCard = GetDetectionCard(interactionId);
            if (detectionCard == null)
            {
                LantavoTracer.TraceError("No detection card found for interaction {0}", interactionId);
                return;
            }

            //set the download as completed, perform snycrhonous extensive call afterwards
            detectionCard.DownloadComplete();
            // Removes the card only if the final size-detection step has already run.
            TryRemoveDetectionCard(detectionCard);
        }

        /// <summary>
        /// Queues the init report as subprocess order 1. A missing card or a null detail is logged
        /// and no subprocess is added.
        /// </summary>
        protected void HandleFileDetailInit(Guid interactionId, LantavoFileDetail fileDetail)
        {
            var detectionCard = GetDetectionCard(interactionId);
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("no DetectionCard for InteractionId {0}",
                    interactionId);
                return;
            }
            if (fileDetail == null)
            {
                LantavoTracer.TraceError("Received file size detection init fileDetails null for interaction id {0}", interactionId);
                return;
            }

            // The detail is adjusted before the client is notified. With adjustFileDetail true,
            // the client's detail becomes the card's FileDetail if the card had none, and
            // NotifyClientFileDetailInit reads that property.
            detectionCard.AddSubProcess(false, 1, card =>
            {
                card.SizeDetectInitReceived();
                card.AdjustFileDetailData(fileDetail, true);
                NotifyClientFileDetailInit(card);
            });
        }

        /// <summary>
        /// A missing card or a null page is logged and dropped, so its order slot gets no
        /// subprocess.
        /// </summary>
        protected void HandlePageDetailDone(Guid interactionId, LantavoPageDetail pageDetail, int indexWithinPageDetails)
        {
            var detectionCard = GetDetectionCard(interactionId);
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("no DetectionCard for InteractionId {0}",
                    interactionId);
                return;
            }
            if (pageDetail == null)
            {
                LantavoTracer.TraceError("Received page size detection finished pageDetails null for interaction id {0}", interactionId);
                return;
            }

            // Page i is queued as order 2 + i, after the init step (order 1). The index also picks
            // the slot in FileDetail.PageDetails, which grows only by appending.
            detectionCard.AddSubProcess(false, 2 + indexWithinPageDetails, card =>
            {
                // The page is merged or appended first, because NotifyClientPageDetailFinished
                // reads it back from FileDetail.PageDetails at the same index.
                card.AdjustPageDetailData(pageDetail, indexWithinPageDetails, true);
                NotifyClientPageDetailFinished(card, indexWithinPageDetails);
            });
        }

        /// <summary>
        /// A canceled detection only records the final report and tries removal. Nothing is stored
        /// and no client notification follows, since TryRemoveDetectionCard skips notifying
        /// canceled cards.
        /// </summary>
        protected void HandleFileDetailDone(Guid interactionId, LantavoFileDetail fileDetail)
        {
            var detectionCard = GetDetectionCard(interactionId);
            if (detectionCard == null)
            {
                LantavoTracer.TraceThisCannotHappen("no DetectionCard for InteractionId {0}",
                    interactionId);
                return;
            }
            if (detectionCard.IsCanceled)
            {
                detectionCard.SizeDetectFinishedReceived();
                TryRemoveDetectionCard(detectionCard);

                return;
            }
            // A null final detail is logged and returns before SizeDetectFinishedReceived, so such
            // a card is never removed by TryRemoveDetectionCard.
            if (fileDetail == null)
            {
                LantavoTracer.TraceError("Received file size detection finished fileDetails null for interaction id {0}", interactionId);
                return;
            }

            // The order numbers keep the steps of one detection in sequence: init is 1, page i is
            // 2 + i, and this final step sits after every page. With 3 pages it gets order 5; with
            // 0 pages it gets 2, so a detection with no pages finishes after init. It is the only
            // step added as final.
            detectionCard.AddSubProcess(true, 2 + fileDetail.TotalNumberOfPages, card =>
            {
                // The closure uses detectionCard rather than card; both refer to the same
                // instance. With adjustFileDetail false, the received detail is normalised but not
                // adopted or merged. What gets stored is the card's own FileDetail, built up by
                // the init and page steps.
                detectionCard.SizeDetectFinishedReceived();
                detectionCard.AdjustFileDetailData(fileDetail, false);
                // The same PageDetails list is the lock in the notify methods and in
                // AdjustPageDetailData. Storing therefore does not overlap a page append or a
                // client send for this card.
                lock (detectionCard.FileDetail.PageDetails)//store under lock
                {
                    JobManager.StoreFileDetail(detectionCard.FileDetail);
                }
                // The card is removed here only if the download is also complete; otherwise the
                // later download report removes it.
                TryRemoveDetectionCard(detectionCard);
                LantavoTracer.TraceInfo(@"Completed file size detection for {0}", fileDetail.OriginalFileName);
            });
        }

        /// <summary>
        /// Sends the initial job file built from the card's FileDetail, display path and template
        /// id. A canceled card or a null job file is traced and nothing is sent. Only
        /// InvalidOperationException from the callback is caught and traced; other exceptions reach
        /// the subprocess.
        /// </summary>
        protected void NotifyClientFileDetailInit(LantavoFileDetailManagerDetectionCard detectionCard)
        {
            if (detectionCard == null) throw new ArgumentNullException(nameof(detectionCard));

            if (detectionCard.IsCanceled)
            {
                LantavoTracer.TraceInfo(@"Received 'FileDetailInit' for already canceled size detection with interactionId '{0}'.",
                    detectionCard.InteractionId);
                return;
            }

            //run on threadpool
            var jobFile = JobManager.ConstructNewJobFile(detectionCard.FileDetail, detectionCard.FileInfoBasic.DisplayFullPath, detectionCard.TemplateId);
            if (jobFile != null)
            {
                try
                {
                    //lock so that connection is not aborted during invoke
                    lock (detectionCard.FileDetail.PageDetails)
                    {
                        CallbackManager.Execute(detectionCard.ClientId, service =>
                            service.ServiceCallbackHandleFileDetailInitialized(detectionCard.InteractionId, detectionCard.CustomId, jobFile));
                    }
                }
                catch (InvalidOperationException ex)
                {
                    LantavoTracer.TraceException(ex, @"Could not send initial file details to client {0}. File: {1}",
                        detectionCard.ClientId, detectionCard.InputFilePath);
                }
            }
            else LantavoTracer.TraceError(@"Unable to send 'FileDetailInit', because no job file could be created from detection card with interactionId '{0}'.",
                    detectionCard.InteractionId);
        }

        /// <summary>
        /// Same flow as the init notification but with the finished callback. It runs inside the
        /// Task.Run started by TryRemoveDetectionCard, so uncaught exceptions end up in that task
        /// rather than in the caller.
        /// </summary>
        protected void NotifyClientFileDetailFinished(LantavoFileDetailManagerDetectionCard detectionCard)
        {
            if (detectionCard == null) throw new ArgumentNullException(nameof(detectionCard));

            if (detectionCard.IsCanceled)
            {
                LantavoTracer.TraceInfo(@"Received 'FileDetailFinished' for already canceled size detection with interaction Id '{0}'.",
                    detectionCard.InteractionId);
                return;
            }

            //run on threadpool
            var jobFile = JobManager.ConstructNewJobFile(detectionCard.FileDetail, detectionCard.FileInfoBasic.DisplayFullPath, detectionCard.TemplateId);
            if (jobFile != null)
            {
                try
                {
                    //lock so that connection is not aborted during invoke
                    lock (detectionCard.FileDetail.PageDetails)
                    {
                        CallbackManager.Execute(detectionCard.ClientId, service =>
                            service.ServiceCallbackHandleFileDetailFinished(detectionCard.InteractionId, detectionCard.CustomId, jobFile));
                    }
                }
                catch (InvalidOperationException ex)
                {
                    LantavoTracer.TraceException(ex, @"Could not send final file details to client {0}. File: {1}",
                        detectionCard.ClientId, detectionCard.InputFilePath);
                }
            }
            else LantavoTracer.TraceError(@"Unable to send 'FileDetailFinished', because no job file could be created from detection card with interaction Id '{0}'.",
                   detectionCard.InteractionId);
        }

        /// <summary>
        /// Reads the page back from the card's FileDetail by index. ElementAtOrDefault gives null
        /// for an index past the end, which is traced and sends nothing.
        /// </summary>
        protected void NotifyClientPageDetailFinished(LantavoFileDetailManagerDetectionCard detectionCard, int indexWithinPageDetails)
        {
            if (detectionCard == null) throw new ArgumentNullException(nameof(detectionCard));

            if (detectionCard.IsCanceled)
            {
                LantavoTracer.TraceInfo(@"Received 'PageDetailFinished' for already canceled size detection with interaction Id '{0}'.",
                    detectionCard.InteractionId);
                return;
            }

            //retrieve page detail
            var pageDetail = detectionCard.FileDetail.PageDetails.ElementAtOrDefault(indexWithinPageDetails);
            if (pageDetail != null)
            {
                //run on threadpool
                var jobPage = JobManager.ConstructNewJobPage(pageDetail, detectionCard.TemplateId);
                if (jobPage != null)
                {
                    try
                    {
                        //lock so that connection is not aborted during invoke
                        lock (detectionCard.FileDetail.PageDetails)
                        {
                            // The callback receives the job page together with the detail and
                            // index that ExecuteWithoutParent passes to it.
                            pageDetail.ExecuteWithoutParent((detail, index) =>
                            {
                                CallbackManager.Execute(detectionCard.ClientId, service =>
                                    service.ServiceCallbackHandlePageDetailFinished(detectionCard.InteractionId, detectionCard.CustomId, jobPage, detail, index));
                            });
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        LantavoTracer.TraceException(ex, @"Could not send page details {2} to client {0}. File: {1}",
                            detectionCard.ClientId, detectionCard.InputFilePath, pageDetail.PageIndex);
                    }
                }
                else LantavoTracer.TraceError(@"Unable to send 'PageDetailFinished', because no job page could be created from detection card with interaction Id '{0}'.",
                        detectionCard.InteractionId);
            }
            else LantavoTracer.TraceThisCannotHappen(@"Provided PageDetail index {1} is out of range during size detection with interaction Id '{0}'.",
                    detectionCard.InteractionId, indexWithinPageDetails);
        }

        #endregion

        #region Properties

        /// <summary>
        /// A shortcut to the connected job manager.
        /// </summary>
        protected ILantavoJobManager JobManager { get; }

        /// <summary>
        /// A shortcut to the connected client manager.
        /// </summary>
        protected ILantavoCallbackManager CallbackManager { get; }

        /// <summary>
        /// A shortcut to the connected setting manager.
        /// </summary>
        protected ILantavoSettingManager SettingManager { get; }

        /// <summary>
        /// Gets or sets whether this instance has already been disposed.
        /// </summary>
        protected virtual Boolean Disposed { set; get; }
        #endregion

        #region Fields

        /// <summary>
        /// Holds one card per InteractionId from request until both the final step and the download
        /// are complete. It is shared by every caller thread, which is why lookups and removals use
        /// the atomic Try methods.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, LantavoFileDetailManagerDetectionCard> _detectionCardCatalog = new System.Collections.Concurrent.ConcurrentDictionary<Guid, LantavoFileDetailManagerDetectionCard>();

        #endregion

        #region LantavoFileDetailManagerDetectionCard

        /// <summary>
        /// Represents an active file size detection.
        /// </summary>
        protected sealed class LantavoFileDetailManagerDetectionCard : LantavoProcessSynchronizer<Guid>
        {
            #region Construction

            /// <summary>
            /// Default constructor.
            /// </summary>
            public LantavoFileDetailManagerDetectionCard(LantavoFileInteractionCard interactionCard, string originalFilePath, string inputFilePath, long inputFileSize, DateTime inputFileLastModified, LantavoFileDetail fileDetail,
                Func<LantavoProcessSynchronizer<Guid>, Task> completingTask)
                : base(/*concurrent*/true, null, null, null, completingTask)
            {
                // Both checks repeat the caller's checks, so a card never holds a null interaction
                // card or a null TemplateId at construction.
                if (interactionCard == null) throw new ArgumentNullException(nameof(interactionCard));
                if (interactionCard.TemplateId == null) throw new ArgumentException(@"The ID of the template must not be null.", nameof(interactionCard));

                _interactionCard = interactionCard;

                OriginalFilePath = originalFilePath; //for job
                InputFilePath = inputFilePath; //input
                InputFileSize = inputFileSize; //input
                InputFileLastModified = inputFileLastModified; //input

                IsSizeDetectInitReceived = false;
                IsSizeDetectFinishedReceived = false;

                // Null unless the extended category found a stored detail. AdjustFileDetailData
                // fills it later from the client's init report.
                FileDetail = fileDetail; //initially null or filled from DB
            }

            #endregion

            #region Methods

            /// <summary>
            /// Marks the size detection as canceled.
            /// </summary>
            public void SizeDetectCanceled()
            {
                // This is the only setter of IsCanceled. Once true, the notify methods and the
                // final step skip the client.
                IsCanceled = true;
            }

            /// <summary>
            /// Informs the card about the size detection node arriving.
            /// </summary>
            public void SizeDetectInitReceived()
            {
                IsSizeDetectInitReceived = true;
            }

            /// <summary>
            /// Informs the card about the size detection node arriving.
            /// </summary>
            public void SizeDetectFinishedReceived()
            {
                IsSizeDetectFinishedReceived = true;
            }

            /// <summary>
            /// Adjust the file details based on the retrieved data from the client.
            /// </summary>
            public void AdjustFileDetailData(LantavoFileDetail fileDetail, bool adjustFileDetail /*on error*/)
            {
                if (fileDetail == null) throw new ArgumentNullException(nameof(fileDetail));

                // Fingerprint and client id are stamped on every call, whatever adjustFileDetail
                // is.
                fileDetail.HashCode = FileInfoBasic.Fingerprint;
                fileDetail.UploaderClientId = ClientId;

                //check for actual file details ... only update on success: adjustFileDetail == false (not (adjustFileDetail == true))
                if (OriginalFilePath != null)
                    fileDetail.OriginalFileName = OriginalFilePath;

                else
                {
                    // A null OriginalFilePath keeps the detail's own name, and a name that is also
                    // null becomes String.Empty so the stored value is never null.
                    LantavoTracer.TraceWarning(@"'OriginalFilePath' was null. Hence not copying over to 'OriginalFileName', because the database does not like null values in here.");
                    if (fileDetail.OriginalFileName == null)
                    {
                        fileDetail.OriginalFileName = String.Empty;
                        LantavoTracer.TraceWarning(@"'OriginalFileName' is null. Set to String.Empty now.");
                    }
                }
                fileDetail.FilePoolFileName = InputFilePath;

                // Size and timestamp are copied only for a known positive size. With the -1
                // placeholder or a 0-byte file, the client's values stay. Example: InputFileSize
                // -1 keeps the detail's FileSizeInBytes as received.
                if (InputFileSize > 0)
                {
                    fileDetail.FileSizeInBytes = InputFileSize;
                    fileDetail.FilePoolFileLastModified = LantavoNewToolsPortable.GetEfDateTime(InputFileLastModified, InputFilePath);
                }

                //actually we don't *actually* need to synchronize Add since it is directly after
                //the CTor for the DetectionCard is called, but just to be safe ...
                lock (fileDetail.PageDetails)
                {
                    // Each incoming page is normalised. If the card already holds a FileDetail,
                    // for example from the database, the page is also merged or appended there.
                    // Example: 2 stored pages and 3 incoming pages merge pages 0 and 1, and page 2
                    // is appended because its index equals Count.
                    for (int i = 0; i < fileDetail.PageDetails.Count; ++i)
                        AdjustPageDetailData(fileDetail.PageDetails.ElementAt(i), i, adjustFileDetail);
                }

                // The incoming detail is adopted only when adjusting and when the card has none
                // yet. An existing FileDetail is kept, and the pages were merged into it above.
                if (adjustFileDetail)
                    if (FileDetail == null)
                    {
                        // Mono reads the pages of a detail the client sent as a fixed-size array; the detected pages are added to them.
                        fileDetail.PageDetails = fileDetail.PageDetails.ToList();
                        FileDetail = fileDetail; //set detailed data in the DetectionCard
                    }
            }

            /// <summary>
            /// Adjust the page details based on the retrieved data from the client.
            /// </summary>
            /// <remarks>Allow partial updates.</remarks>
            public void AdjustPageDetailData(LantavoPageDetail pageDetail, int indexWithinPageDetails, bool adjustFileDetail)
            {
                // Nulls are replaced before storing or sending, even when no merge follows.
                if (pageDetail == null) throw new ArgumentNullException(nameof(pageDetail));

                pageDetail.Title = pageDetail.Title ?? String.Empty;
                pageDetail.ScanPassCache = pageDetail.ScanPassCache ?? String.Empty; /*Will be empty, but is not allowed to be null on client side.*/
                pageDetail.PreviewImageFile = pageDetail.PreviewImageFile ?? "DUMMY"; /*OVER-NOTE: This conversion is not totally right in order to be able to discover defects.*/

                // A merge is possible only with the flag set and an existing FileDetail. Otherwise
                // only the normalisation above applies.
                if (adjustFileDetail && FileDetail != null)
                {
                    var fileDetailPageDetail = FileDetail.PageDetails.ElementAtOrDefault(indexWithinPageDetails);
                    if (fileDetailPageDetail == null)
                    {
                        //actually we don't *actually* need to synchronize Add since it is directly after
                        //the CTor for the DetectionCard is called, but just to be safe ...
                        lock (FileDetail.PageDetails)
                        {
                            // PageDetails grows by appending, so a missing index must equal Count.
                            // On a mismatch the trace fires but the page is still appended.
                            // Example: Count 2 and index 4 leave the page at index 2.
                            if (indexWithinPageDetails != FileDetail.PageDetails.Count)
                                LantavoTracer.TraceThisCannotHappen(@"Provided index is {0}, but expected is {1}. ({1} is implicitly used by Add-method.)",
                                    indexWithinPageDetails, FileDetail.PageDetails.Count);

                            FileDetail.PageDetails.Add(pageDetail);
                        }
                    }
                    else if (fileDetailPageDetail != pageDetail)
                    {
                        // Merged only when a different object holds the slot. If the detail was
                        // adopted, the page is already that object and nothing is done.
                        fileDetailPageDetail.Merge(pageDetail);
                    }
                }
            }

            /// <summary>
            /// Adapts a per-card action to the synchronizer's parameterless action. A null action
            /// yields a subprocess that does nothing. The result of the base AddSubProcess is
            /// returned unchanged.
            /// </summary>
            public bool AddSubProcess(bool isFinalSubProcess, int orderNumber, Action<LantavoFileDetailManagerDetectionCard> action)
            {
                return AddSubProcess(isFinalSubProcess, orderNumber, () =>
                {
                    if (action != null)
                        action(this);
                });
            }

            /// <summary>
            /// Sets a flag, if the file could be downloaded.
            /// </summary>
            public void DownloadComplete()
            {
                // One of the two flags TryRemoveDetectionCard requires before removing the card.
                IsDownloadComplete = true;
            }

            #endregion

            #region Properties

            /// <summary>
            /// The identity properties all read through to the interaction card instead of copying
            /// its values.
            /// </summary>
            public Guid ClientId { get { return _interactionCard.ClientId; } }

            public Guid InteractionId { get { return _interactionCard.InteractionId; } }

            public Guid? CustomId { get { return _interactionCard.CustomId; } }

            public LantavoInteractionCategory InteractionCategory { get { return _interactionCard.InteractionCategory; } }

            public Boolean DetectColor { get { return _interactionCard.DetectColor; } }

            public ILantavoFileInfoBasic FileInfoBasic { get { return _interactionCard.FileInfoBasic; } }

            /// <summary>
            /// A null TemplateId maps to Guid.Empty; the constructor rejects null when the card is
            /// created.
            /// </summary>
            public Guid TemplateId { get { return _interactionCard.TemplateId ?? Guid.Empty; } }

            public Boolean IsSizeDetectInitReceived { get; private set; }

            public Boolean IsSizeDetectFinishedReceived { get; private set; }

            public Boolean IsDownloadComplete { get; private set; }

            public Boolean IsCanceled { get; private set; }

            public string OriginalFilePath { get; private set; }

            public string InputFilePath { get; private set; }

            public long InputFileSize { get; private set; }

            public DateTime InputFileLastModified { get; private set; }

            public LantavoFileDetail FileDetail { get; private set; }

            #endregion

            #region Fields

            /// <summary>
            /// Source of every identity property above. It is assigned only in the constructor.
            /// </summary>
            private LantavoFileInteractionCard _interactionCard; //is an operational dto

            #endregion
        }
        #endregion
    }
}
