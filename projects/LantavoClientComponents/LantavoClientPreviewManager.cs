namespace De.Lantavo.Client.Common
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Threading;
    using System.Threading.Tasks;

    using De.Lantavo.Client.Common.Controllers;
    using De.DorraRo;
    using De.DorraRo.FileSystem;
    using De.DorraRo.Model;
    using De.Lantavo.GraphicsEngine;

    /// <summary>
    /// Different permanent operation runs require a preview manager.
    /// This manager provides previews with its own PreviewSize enum.
    /// </summary>
    public sealed class LantavoClientPreviewManager : ILantavoPreviewProvider, ILantavoDownloadAcceptor
    {
        /// <summary>
        /// One lock per preview identifier, shared by every manager instance because the catalog is
        /// static. A request takes it before registering its card and gives it back when the card
        /// is finished, so two requests for the same preview file never overlap.
        /// </summary>
        private static LantavoConcurrentLockCatalog<string> _previewLockCatalog =
            new LantavoConcurrentLockCatalog<string>();

        private const string _imageExtension = ".png";

        /// <summary>
        /// The proxy providing preview results.
        /// </summary>
        private readonly ILantavoPreviewProxy _previewProxy;

        /// <summary>
        /// The path of the preview directory for the current thread.
        /// </summary>
        private readonly string _previewDirectoryPath;

        /// <summary>
        /// ConcurrentDictionary of request cards used to identify requested previews.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoClientPreviewManagerRequestCard> _requestCardCatalog;
        private readonly ConcurrentDictionary<Guid, LantavoClientPreviewTileManagerRequestCard> _tileRequestCardCatalog;

        /// <summary>
        /// All previously requested preview files identified by their preview identifier.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _previewFilePathByPreviewIdentifier;

        private readonly ILantavoGraphicsEngineController _graphicsEngineController;

        private ILantavoGraphicsEngineProvider _graphicsEngineProvider;

        private ILantavoJobItemsController _jobItemsController;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoClientPreviewManager"/> class.
        /// </summary>
        /// <param name="previewProxy">
        /// The proxy providing preview results.
        /// </param>
        /// <param name="previewDirectoryPath">
        /// The path of the preview directory for the current thread.
        /// </param>
        /// <param name="graphicsEngineController"></param>
        /// <param name="jobItemsController"></param>
        [LantavoTraceEntryExit]
        public LantavoClientPreviewManager(
            ILantavoPreviewProxy previewProxy,
            string previewDirectoryPath,
            ILantavoGraphicsEngineController graphicsEngineController,
            ILantavoJobItemsController jobItemsController)
        {
            if (previewProxy == null)
            {
                throw new ArgumentNullException("previewProxy");
            }

            if (previewDirectoryPath == null)
            {
                throw new ArgumentNullException("previewDirectoryPath");
            }

            if (jobItemsController == null)
            {
                throw new ArgumentNullException("jobItemsController");
            }

            _previewProxy = previewProxy;
            _previewDirectoryPath = previewDirectoryPath;
            _requestCardCatalog = new ConcurrentDictionary<Guid, LantavoClientPreviewManagerRequestCard>();
            _tileRequestCardCatalog = new ConcurrentDictionary<Guid, LantavoClientPreviewTileManagerRequestCard>();
            _previewFilePathByPreviewIdentifier = new ConcurrentDictionary<string, string>();
            _jobItemsController = jobItemsController;
            _jobItemsController.JobItemChanged += JobItemsController_JobItemChanged;

            // Clean up the directory first
            CleanUpDirectory();

            // And make sure the right default previews are present in the directory for any other
            // size.
            var standardPreviewSizes = Enum.GetValues(typeof(LantavoStandardPreviewSize));
            // None is skipped because it has no default resource. Every other size gets its
            // default image written once the directory has been cleared.
            foreach (LantavoStandardPreviewSize standardPreviewSize in standardPreviewSizes)
            {
                if (standardPreviewSize != LantavoStandardPreviewSize.None)
                {
                    this.CheckOrCreateDefaultPreviewPath(standardPreviewSize);    
                }
            }
            
            // The engine controller is optional. Without it, every preview comes through the
            // proxy.
            if (graphicsEngineController != null)
            {
                _graphicsEngineController = graphicsEngineController;
                _graphicsEngineController.PropertyChanged += this.GraphicsEngineController_PropertyChanged;
                _graphicsEngineProvider = _graphicsEngineController.GraphicsEngineProvider;
            }
        }

        /// <summary>
        /// Gets the path of the default preview for the given size.
        /// </summary>
        /// <param name="standardPreviewSize">The desired size.</param>
        /// <returns>
        /// The preview path.
        /// </returns>
        [LantavoTraceEntryExit]
        public string GetDefaultPreviewPath(LantavoStandardPreviewSize standardPreviewSize)
        {
            return this.CheckOrCreateDefaultPreviewPath(standardPreviewSize);
        }

        /// <summary>
        /// Gets the path of the error preview for the given size.
        /// </summary>
        /// <param name="standardPreviewSize">The desired size.</param>
        /// <returns>
        /// The preview path.
        /// </returns>
        [LantavoTraceEntryExit]
        public string GetErrorPreviewPath(LantavoStandardPreviewSize standardPreviewSize)
        {
            return this.CheckOrCreateErrorPreviewPath(standardPreviewSize);
        }

        /// <summary>
        /// Request a preview to be generated or asks the client for the existing path of the preview and
        /// deliver it to the given callback when the preview is ready. 
        /// </summary>
        /// <param name="fileDetail">
        /// The fileDetail to check with.
        /// </param>
        /// <param name="pageIndex">
        /// The page index of the preview.
        /// </param>
        /// <param name="standardPreviewSize">
        /// The desired preview size.
        /// </param>
        /// <param name="previewCallback">
        /// The callback delivering the preview path.
        /// </param>
        [LantavoTraceEntryExit]
        public void RequestPreview(LantavoFileDetail fileDetail, int pageIndex, LantavoStandardPreviewSize standardPreviewSize, Action<string> previewCallback)
        {
            if (previewCallback == null)
            {
                throw new ArgumentNullException("previewCallback");
            }

            if (fileDetail == null)
            {
                throw new ArgumentNullException("fileDetail");
            }

            string previewPath = this.PreviewFilePath(fileDetail.HashCode, pageIndex, standardPreviewSize);

            // Define a callback that initiates the actual request.
            // We need this, because we might not know the request ID before the card has been
            // initialized.
            Func<Guid, bool> requestPreviewTransferCallback;
            // A local engine is used only when it is present and says it can render this file.
            // Otherwise the server proxy is asked.
            if (_graphicsEngineProvider != null && _graphicsEngineProvider.CanDoPreviewInClient(fileDetail))
            {
                requestPreviewTransferCallback = 
                    (customId) => this.RequestPreviewFromLocalGraphicsEngine(customId, fileDetail, pageIndex, standardPreviewSize);
            }
            else
            {
                requestPreviewTransferCallback =
                    (customId) => _previewProxy.RequestPreviewTransfer(fileDetail.HashCode, pageIndex, standardPreviewSize, customId);
            }

            this.DoRequestPreview(requestPreviewTransferCallback, previewPath, previewCallback, fileDetail.HashCode, pageIndex);
        }

        /// <summary>
        /// Request a preview to be generated or asks the client for the existing path of the preview and
        /// deliver it to the given callback when the preview is ready. 
        /// </summary>
        /// <param name="fileDetail">
        /// The fileDetail to check with.
        /// </param>
        /// <param name="pageIndex">
        /// The page index of the preview.
        /// </param>
        /// <param name="previewSize">
        /// The desired preview size.
        /// </param>
        /// <param name="previewCallback">
        /// The callback delivering the preview path.
        /// </param>
        [LantavoTraceEntryExit]
        public void RequestPreview(LantavoFileDetail fileDetail, int pageIndex, LantavoPixelSize previewSize, Action<string> previewCallback)
        {
            if (previewCallback == null)
            {
                throw new ArgumentNullException("previewCallback");
            }

            if (fileDetail == null)
            {
                throw new ArgumentNullException("fileDetail");
            }
            if (previewSize == null)
            {
                throw new ArgumentNullException("previewSize");
            }

            string previewPath = this.PreviewFilePath(fileDetail.HashCode, pageIndex, previewSize);

            // Define a callback that initiates the actual request.
            // We need this, because we might not know the request ID before the card has been
            // initialized.
            Func<Guid, bool> requestPreviewTransferCallback = (customId) => _previewProxy.RequestPreviewTransfer(fileDetail.HashCode, pageIndex, previewSize, customId);

            this.DoRequestPreview(requestPreviewTransferCallback, previewPath, previewCallback, fileDetail.HashCode, pageIndex);
        }

        /// <summary>
        /// Stop the pending preview transfer for the given stored file patch.
        /// </summary>
        /// <param name="fileIdentifiers">
        /// A collection of identifiers to match the fingerprint of the files with.
        /// </param>
        [LantavoTraceEntryExit]
        public void CancelPreviewRequest(IEnumerable<string> fileIdentifiers)
        {
            if (fileIdentifiers == null)
            {
                throw new ArgumentNullException("fileIdentifiers");
            }

            // ToList takes a snapshot so that FinishPreviewRequest can remove cards from the
            // catalog while this loop runs over them.
            var requestCards = this._requestCardCatalog
                .Where((x) => fileIdentifiers.Contains(x.Value.FileIdentifier))
                .ToList();

            if (!requestCards.Any())
            {
                return;    
            }

            var requestCardIds = requestCards
                .Select((x) => x.Key);
            if (requestCardIds.Any())
            {
                this.CancelPreviewRequest(requestCardIds);
            }

            foreach (var requestCard in requestCards)
            {
                // Finishing as not ready runs no callback. It drops the card and releases the
                // preview lock that DoRequestPreview acquired.
                this.FinishPreviewRequest(requestCard.Value, false);
            }
        }

        /// <summary>
        /// Stop the pending preview transfer for the given stored file patch.
        /// </summary>
        /// <param name="fileIdentifiers">
        /// A collection of identifiers to match the fingerprint of the files with.
        /// </param>
        [LantavoTraceEntryExit]
        public void CancelTilePreviewRequest(IEnumerable<string> fileIdentifiers)
        {
            if (fileIdentifiers == null)
            {
                throw new ArgumentNullException("fileIdentifiers");
            }

            var requestCards = this._tileRequestCardCatalog
                .Where((x) => fileIdentifiers.Contains(x.Value.FileIdentifier))
                .ToList();

            if (!requestCards.Any())
            {
                return;    
            }

            var requestCardIds = requestCards
                .Select((x) => x.Key);
            if (requestCardIds.Any())
            {
                // Tile request IDs go through the same cancel routine as page previews, so the
                // engine or proxy receives them together with any page preview IDs.
                this.CancelPreviewRequest(requestCardIds);
            }

            foreach (var requestCard in requestCards)
            {
                this.FinishPreviewRequest(requestCard.Value, false);
            }
        }

        /// <summary>
        /// Request a preview to be generated or asks the client for the existing path of the preview and
        /// deliver it to the given callback when the preview is ready. 
        /// </summary>
        /// <param name="fileDetail">
        /// The fileDetail to check with.
        /// </param>
        /// <param name="pageIndex">
        /// The page index of the preview.
        /// </param>
        /// <param name="tilesWithCallbacks">List with preview tiles</param>
        /// <param name="previewSizeWithScaling">The desired preview size.</param>
        /// <param name="filterContainer">List with output filters.</param>
        [LantavoTraceEntryExit]
        public void RequestTilePreview(LantavoFileDetail fileDetail, int pageIndex, IEnumerable<LantavoGffPreviewTileWithCallback> tilesWithCallbacks, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            if (fileDetail == null)
            {
                throw new ArgumentNullException("fileDetail");
            }
            if (tilesWithCallbacks == null)
            {
                throw new ArgumentNullException("tilesWithCallbacks");
            }
            if (previewSizeWithScaling == null)
            {
                throw new ArgumentNullException("previewSizeWithScaling");
            }
            if (filterContainer == null)
            {
                throw new ArgumentNullException("filterContainer");
            }
            
            // Define a callback that initiates the actual request.
            // We need this, because we might not know the request ID before the card has been
            // initialized.
            Func<Guid, bool> requestTilePreviewTransferCallback;
            if (_graphicsEngineProvider != null && _graphicsEngineProvider.CanDoPreviewInClient(fileDetail))
            {
                requestTilePreviewTransferCallback =
                    (requestId) => this.RequestPreviewTilesFromLocalGraphicsEngine(requestId, fileDetail, pageIndex, previewSizeWithScaling, filterContainer);
            }
            else
            {
                requestTilePreviewTransferCallback =
                    (requestId) => _previewProxy.RequestTilePreviewTransfer(fileDetail.HashCode, pageIndex, tilesWithCallbacks.Select(y => y.GffPreviewTile), previewSizeWithScaling, requestId, filterContainer);
            }

            this.DoRequestTilePreview(requestTilePreviewTransferCallback, fileDetail.HashCode, pageIndex, tilesWithCallbacks);
        }

        /// <summary>
        /// Deletes a preview subdirectory.
        /// </summary>
        /// <param name="subdirectory">The name of the subdirectory to delete.</param>
        /// <returns>True if the opration was successful. Fals in any other case.</returns>
        [LantavoTraceEntryExit]
        public bool DeletePreviewSubdirectory(string subdirectory)
        {
            // An empty directory path would make Path.Combine return only the subdirectory name,
            // so the call is refused before anything is deleted.
            if (!String.IsNullOrWhiteSpace(_previewDirectoryPath) && !String.IsNullOrWhiteSpace(subdirectory))
            {
                string subdirectoryPath = string.Empty;
                try
                {
                    subdirectoryPath = Path.Combine(_previewDirectoryPath, subdirectory);
                    // The deletion is recursive. Any failure is traced and reported as false,
                    // never thrown.
                    Directory.Delete(subdirectoryPath, true);
                    return true;
                }
                catch (Exception exception)
                {
                    LantavoTracer.TraceInfo(
                        "Couldn't delete the preview subdirectory {0}, because of the following exception: {1}",
                        subdirectoryPath,
                        LantavoNewToolsPortable.MessageAndType(exception));
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the download path for an interaction. If the request card is found, the preview path is returned and
        /// Item2 is set to false, to indicate that the preview file doesn't need to be locked.
        /// Item1 will be null if the interactionCategory is not for for a preview or the card couldn't be found.
        /// </summary>
        /// <param name="interactionId">The interaction ID.</param>
        /// <param name="customId">The custom ID, which is the request card ID.</param>
        /// <param name="interactionCategory">The category of the interaction.</param>
        /// <param name="fileInfoBasic"></param>
        /// <returns>Item1 is the path or NULL if the file already exists. Item2 indicates whether the file contains to be
        /// locked and unlocked afterwards by the LantavoServiceProxy.</returns>
        public Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            if (interactionCategory != LantavoInteractionCategory.ClientPreview)
            {
                return this.GetDownloadPathUnhandled(interactionCategory);
            }

            LantavoClientPreviewManagerRequestCard requestCard;
            // The custom ID of a preview download is the request card ID, which is the ID passed
            // to the proxy in RequestPreview.
            if (this.TryGetRequestCard(customId, out requestCard))
            {
                // A null result tells the downloader there is nothing to write. Item2 is false
                // because this manager's own per-identifier lock already guards the file.
                if (!File.Exists(requestCard.PreviewPath))
                {
                    return new Tuple<string, bool>(requestCard.PreviewPath, false);
                }

                // The preview exists, so just return without any prior actions.
                return null;
            }

            // The card is not available, so also just return without any prior actions.
            return null;
        }

        /// <summary>
        /// Informs the handler that the download is finished, so the handler is able to react based on it. It is
        /// able to return a new temp path if the original download path was changed... etc.
        /// </summary>
        /// <param name="interactionId">The interaction ID.</param>
        /// <param name="customId">The custom ID, which is the request card ID.</param>
        /// <param name="interactionCategory">The category of the interaction.</param>
        /// <param name="canceled">Indicates whether the download has been cancelled or has been finished successful</param>
        /// <param name="finalFilePath">In some cases, the file path isn't the same as the temp path, e.g. XPS. So a method of GetDownloadPath() may
        /// returned NULL because the file path of the temp and the file itself should be the same. Then InformDownloadFinished()
        /// must return the new file path, so that LantavoServiceProxy is able to copy, unlock, delete the file now or in the future.
        /// See also LantavoServiceProxy.DownloadAllUnlocked().</param>
        /// <returns>Whether the handling is done.</returns>
        public bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            if (interactionCategory != LantavoInteractionCategory.ClientPreview)
            {
                return this.InformDownloadFinishedUnhandled(interactionCategory);
            }

            LantavoClientPreviewManagerRequestCard requestCard;
            if (this.TryGetRequestCard(customId, out requestCard))
            {
                // As there are different previews with the same file path, the valid file path may be
                // the one of an existing file, so the PreviewPath would be wrong, that's why we need to
                // fix this.
                if (finalFilePath != null && requestCard.PreviewPath != finalFilePath)
                {
                    // The card's path is replaced so that the path given to the callback and
                    // recorded in the cache is the file that actually exists.
                    requestCard.PreviewPath = finalFilePath;
                }

                // Call to preview manager about the finished download
                this.FinishPreviewRequest(requestCard, !canceled);
                // True tells the caller that the card was found and the request is finished,
                // whether it succeeded or was canceled.
                return true;
            }

            // The card is not available, so also just return without any prior actions.
            return false;
        }

        private void CleanUpDirectory(string filter)
        {
            if (!string.IsNullOrWhiteSpace(_previewDirectoryPath))
            {
                try
                {
                    var previewDirectoryInfo = new DirectoryInfo(_previewDirectoryPath);
                    if (previewDirectoryInfo.Exists)
                    {
                        // Only the top level is searched. Subdirectories are handled by
                        // DeletePreviewSubdirectory instead.
                        FileInfo[] files = previewDirectoryInfo.GetFiles(filter, SearchOption.TopDirectoryOnly);
                        foreach (var file in files)
                        {
                            try
                            {
                                file.Delete();
                            }
                            catch (IOException)
                            {
                                // Don't care if a given file couldn't be deleted.
                                // Normally happens if those files are used
                            }
                            catch (SecurityException)
                            {
                                // Don't care if a given file couldn't be deleted.
                            }
                        }
                    }
                }
                catch (SecurityException)
                {
                    // Don't care if a file information couldn't be retrieved.
                }
                catch (ArgumentException)
                {
                    // Don't care if a file information couldn't be retrieved.
                }
                catch (PathTooLongException)
                {
                    // Don't care if a file information couldn't be retrieved.
                }
            }
        }

        /// <summary>
        /// Cleans up the directory.
        /// </summary>
        private void CleanUpDirectory()
        {
            LantavoNewTools.CreateOrClearDirectory(_previewDirectoryPath, false);
        }

        /// <summary>
        /// Action called to initiate the actual preview generation.
        /// </summary>
        /// <param name="requestPreviewTransferCallback">
        /// The action which takes the custom id and returns it.
        /// May throw an exception if the id is already in use.
        /// </param>
        /// <param name="previewPath">The path where the preview should be generated if it doesn't already exist.</param>
        /// <param name="previewCallback">The callback called when the requested preview is available.</param>
        /// <param name="fileIdentifier">Fingerprint of the file to preview.</param>
        /// <param name="pageIndex">The index of the page (layer) which should be previewed.</param>
        private void DoRequestPreview(
            Func<Guid, bool> requestPreviewTransferCallback,
            string previewPath,
            Action<string> previewCallback,
            string fileIdentifier,
            int pageIndex)
        {
            LantavoClientPreviewManagerRequestCard requestCard =
                new LantavoClientPreviewManagerRequestCard(previewPath, previewCallback, fileIdentifier, pageIndex);

            Task.Factory.StartNew(
                () =>
                    {
                        try
                        {
                            // The lock is taken here and released in FinishPreviewRequest, not in
                            // this block. It is held across the asynchronous transfer or local
                            // rendering, and a second request for the same PreviewIdentifier waits
                            // on this worker thread until the first one finishes.
                            _previewLockCatalog.AcquireLock(requestCard.PreviewIdentifier);

                            // Try to register the request card.
                            if (_requestCardCatalog.TryAdd(requestCard.RequestId, requestCard))
                            {
                                // The request card could be added successfully, proceed with the
                                // preview request.
                                if (_previewFilePathByPreviewIdentifier.ContainsKey(requestCard.PreviewIdentifier)
                                    && File.Exists(
                                        _previewFilePathByPreviewIdentifier[requestCard.PreviewIdentifier]))
                                {
                                    // The preview already exists and the file is available.
                                    requestCard.PreviewPath =
                                    _previewFilePathByPreviewIdentifier[requestCard.PreviewIdentifier];
                                    // Finishing runs on a separate task so the preview callback is
                                    // never invoked while this worker still runs the request
                                    // setup.
                                    Task.Factory.StartNew(
                                        () =>
                                        this.FinishPreviewRequest(requestCard, true));
                                }
                                else if (File.Exists(requestCard.PreviewPath))
                                {
                                    // The preview hasn't been requested yet, but it exists. No problem, finish
                                    // request as we already have the preview.
                                    Task.Factory.StartNew(
                                        () =>
                                        this.FinishPreviewRequest(requestCard, true));
                                }
                                else if (!requestPreviewTransferCallback.Invoke(requestCard.RequestId)) // Preview is not available, so we need to go on with the request.
                                {
                                    // If the request failed, there's no preview file available. Finish the request with
                                    // "isReady" set to false.
                                    LantavoTracer.TraceInfo("Preview not available. {0}", requestCard.PreviewPath);
                                    Task.Factory.StartNew(
                                        () =>
                                        this.FinishPreviewRequest(requestCard, false));
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceThisCannotHappen(
                                    "Trying to add a value for existing request ID {0}.",
                                    requestCard.RequestId);
                                _previewLockCatalog.ReleaseLock(requestCard.PreviewIdentifier);
                            }
                        }
                        catch (Exception exception)
                        {
                            // Every path that fails before a finish is scheduled has to release
                            // the lock here. Without this, later requests for the same preview
                            // identifier would block for good.
                            _previewLockCatalog.ReleaseLock(requestCard.PreviewIdentifier);
                            LantavoTracer.TraceException(exception);
                        }
                    });
        }

        /// <summary>
        /// Action called to initiate the actual preview generation.
        /// </summary>
        /// <param name="requestPreviewTransferCallback">
        /// The action which takes the custom id and returns it.
        /// May throw an exception if the id is already in use.
        /// </param>
        /// <param name="fileIdentifier">Fingerprint of the file to preview.</param>
        /// <param name="pageIndex">The index of the page (layer) which should be previewed.</param>
        /// <param name="tilesWithCallbacks">Tiles for the Preview.</param>
        private void DoRequestTilePreview(
            Func<Guid, bool> requestPreviewTransferCallback,
            string fileIdentifier,
            int pageIndex,
            IEnumerable<LantavoGffPreviewTileWithCallback> tilesWithCallbacks)
        {
            LantavoClientPreviewTileManagerRequestCard requestCard =
                new LantavoClientPreviewTileManagerRequestCard(fileIdentifier, pageIndex, tilesWithCallbacks);

            Task.Factory.StartNew(
                () =>
                    {
                        try
                        {
                            _previewLockCatalog.AcquireLock(requestCard.PreviewIdentifier);

                            // Try to register the request card.
                            if (_tileRequestCardCatalog.TryAdd(requestCard.RequestId, requestCard))
                            {
                                // The request card could be added successfully, proceed with the
                                // preview request.
                                if (!requestPreviewTransferCallback.Invoke(requestCard.RequestId)) // Preview is not available, so we need to go on with the request.
                                {
                                    // If the request failed, there's no preview file available. Finish the request with
                                    // "isReady" set to false.
                                    LantavoTracer.TraceInfo("Tile Preview not available.");
                                    Task.Factory.StartNew(
                                        () =>
                                        this.FinishPreviewRequest(requestCard, false));
                                }
                            }
                            else
                            {
                                LantavoTracer.TraceThisCannotHappen(
                                    "Trying to add a value for existing request ID {0}.",
                                    requestCard.RequestId);
                                _previewLockCatalog.ReleaseLock(requestCard.PreviewIdentifier);
                            }
                        }
                        catch (Exception exception)
                        {
                            _previewLockCatalog.ReleaseLock(requestCard.PreviewIdentifier);
                            LantavoTracer.TraceException(exception);
                        }
                    });
        }

        /// <summary>
        /// Finishes the preview request.
        /// </summary>
        /// <param name="requestCard">
        /// The card identifying the request.
        /// </param>
        /// <param name="isReady">
        /// Flag indicating if the requested preview is ready.
        /// </param>
        [LantavoTraceEntryExit]
        private void FinishPreviewRequest(LantavoClientPreviewManagerRequestCard requestCard, bool isReady)
        {
            if (requestCard == null)
            {
                throw new ArgumentNullException("requestCard");
            }

            try
            {
                if (isReady)
                {
                    if (requestCard.PreviewCallback != null)
                    {
                        // Deliver result via instance callback.
                        requestCard.PreviewCallback(requestCard.PreviewPath);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Callback is null. Preview is ready: {0}", requestCard.PreviewPath);
                    }

                    // The preview is ready, so it's okay to add it to the preview catalog.
                    _previewFilePathByPreviewIdentifier.TryAdd(requestCard.PreviewIdentifier, requestCard.PreviewPath);
                }
                else
                {
                    LantavoTracer.TraceDebug("Preview is not ready: {0}", requestCard.PreviewPath);
                }

                // Preview has been finished or otherwise failed, so the request card can be removed.
                _requestCardCatalog.TryRemove(requestCard.RequestId, out requestCard);
            }
            finally
            {
                try
                {
                    if (requestCard != null)
                    {
                        _previewLockCatalog.ReleaseLock(requestCard.PreviewIdentifier);
                    }
                }
                catch (SemaphoreFullException exception)
                {
                    // A release beyond the lock's count throws SemaphoreFullException. It is only
                    // traced so that the callbacks that already ran are not turned into failures.
                    LantavoTracer.TraceException(exception, "HOTFIX ONLY!");
                }
            }
        }

        /// <summary>
        /// Finishes the preview request.
        /// </summary>
        /// <param name="requestCard">
        /// The card identifying the request.
        /// </param>
        /// <param name="isReady">
        /// Flag indicating if the requested preview is ready.
        /// </param>
        [LantavoTraceEntryExit]
        private void FinishPreviewRequest(LantavoClientPreviewTileManagerRequestCard requestCard, bool isReady)
        {
            if (requestCard == null)
            {
                throw new ArgumentNullException("requestCard");
            }

            try
            {
                foreach (var tileWithCallbacks in requestCard.TilesWithCallbacks)
                {
                    if (tileWithCallbacks.Callback != null)
                    {
                        // Deliver result via instance callback.
                        tileWithCallbacks.Callback(tileWithCallbacks.GffPreviewTile.OutputFileName, isReady);
                    }
                    else
                    {
                        LantavoTracer.TraceWarning("Callback is null. Tile Preview is ready:");
                    }
                }

                // Preview has been finished or otherwise failed, so the request card can be removed.
                _tileRequestCardCatalog.TryRemove(requestCard.RequestId, out requestCard);
            }
            finally
            {
                try
                {
                    if (requestCard != null)
                    {
                        _previewLockCatalog.ReleaseLock(requestCard.PreviewIdentifier);
                    }
                }
                catch (SemaphoreFullException exception)
                {
                    LantavoTracer.TraceException(exception, "HOTFIX ONLY!");
                }
            }
        }

        /// <summary>
        /// Tries to get the request card with the given custom ID from the request cards.
        /// </summary>
        /// <param name="customId">The custom ID to get request card for. Is null if there is no value for it.</param>
        /// <param name="requestCard">See return value description.</param>
        /// <returns>True if the custom ID is not null and the request card with the given ID is found in the dictionary.
        /// If true, the output variable <paramref name="requestCard"/> is not null, else it is null.</returns>
        [LantavoTraceEntryExit]
        private bool TryGetRequestCard(
            Guid? customId, out LantavoClientPreviewManagerRequestCard requestCard)
        {
            // A card stored as null counts as not found, and the out value is set to null in every
            // failure case.
            if (customId != null && _requestCardCatalog.TryGetValue(customId.Value, out requestCard))
            {
                if (requestCard != null)
                {
                    return true;
                }
            }

            requestCard = null;
            return false;
        }

        /// <summary>
        /// Tries to get the request card with the given custom ID from the request cards.
        /// </summary>
        /// <param name="customId">The custom ID to get request card for. Is null if there is no value for it.</param>
        /// <param name="requestCard">See return value description.</param>
        /// <returns>True if the custom ID is not null and the request card with the given ID is found in the dictionary.
        /// If true, the output variable <paramref name="requestCard"/> is not null, else it is null.</returns>
        [LantavoTraceEntryExit]
        private bool TryGetTileRequestCard(
            Guid? customId, out LantavoClientPreviewTileManagerRequestCard requestCard)
        {
            if (customId != null && _tileRequestCardCatalog.TryGetValue(customId.Value, out requestCard))
            {
                if (requestCard != null)
                {
                    return true;
                }
            }

            requestCard = null;
            return false;
        }

        /// <summary>
        /// Gets the default preview path, creating the file if it isn't available yet.
        /// </summary>
        /// <param name="standardPreviewSize">The desired preview size.</param>
        [LantavoTraceEntryExit]
        private string CheckOrCreateDefaultPreviewPath(LantavoStandardPreviewSize standardPreviewSize)
        {
            string defaultPreviewFilePath = this.DefaultPreviewFilePath(standardPreviewSize);

            // Check if the file already exists
            if (File.Exists(defaultPreviewFilePath))
            {
                return defaultPreviewFilePath;
            }

            System.Drawing.Bitmap defaultBitmapPreview;

            switch (standardPreviewSize)
            {
                case LantavoStandardPreviewSize.Small:
                    defaultBitmapPreview = Resources.DefaultPreview_Small;
                    break;
                case LantavoStandardPreviewSize.Medium:
                    defaultBitmapPreview = Resources.DefaultPreview_Middle;
                    break;
                case LantavoStandardPreviewSize.Large:
                    defaultBitmapPreview = Resources.DefaultPreview_Large;
                    break;
                default:
                    defaultBitmapPreview = null;
                    LantavoTracer.TraceWarning(
                        @"Unknown {0} value: {1}".ToFormat(
                            CultureInfo.InvariantCulture,
                            "standardPreviewSize",
                            standardPreviewSize));
                    break;
            }

            // Save bitmap That may throw an exception, in that case the file doesn't exists
            if (defaultBitmapPreview != null)
            {
                try
                {
                    defaultBitmapPreview.Save(defaultPreviewFilePath);
                }
                catch (System.Runtime.InteropServices.ExternalException e)
                {
                    LantavoTracer.TraceException(e);
                }
            }

            // Check if the file exists or not.
            if (File.Exists(defaultPreviewFilePath))
            {
                return defaultPreviewFilePath;
            }

            // Null means neither an existing file nor a written one is available, which happens
            // for unknown sizes and for failed saves.
            return null;
        }

        /// <summary>
        /// Gets the error preview path, creating the file if it isn't available yet.
        /// </summary>
        /// <param name="standardPreviewSize">The desired preview size.</param>
        [LantavoTraceEntryExit]
        private string CheckOrCreateErrorPreviewPath(LantavoStandardPreviewSize standardPreviewSize)
        {
            string errorPreviewFilePath = this.ErrorPreviewFilePath(standardPreviewSize);

            // Check if the file already exists
            if (File.Exists(errorPreviewFilePath))
            {
                return errorPreviewFilePath;
            }

            System.Drawing.Bitmap errorBitmapPreview;

            switch (standardPreviewSize)
            {
                case LantavoStandardPreviewSize.Small:
                    errorBitmapPreview = Resources.ErrorPreview_Small;
                    break;
                case LantavoStandardPreviewSize.Medium:
                    errorBitmapPreview = Resources.ErrorPreview_Middle;
                    break;
                case LantavoStandardPreviewSize.Large:
                    errorBitmapPreview = Resources.ErrorPreview_Large;
                    break;
                default:
                    errorBitmapPreview = null;
                    LantavoTracer.TraceWarning(
                        @"Unknown {0} value: {1}".ToFormat(
                            CultureInfo.InvariantCulture,
                            "standardPreviewSize",
                            standardPreviewSize));
                    break;
            }

            // Save bitmap That may throw an exception, in that case the file doesn't exists
            if (errorBitmapPreview != null)
            {
                try
                {
                    errorBitmapPreview.Save(errorPreviewFilePath);
                }
                catch (System.Runtime.InteropServices.ExternalException e)
                {
                    LantavoTracer.TraceException(e);
                }
            }

            // Check if the file exists or not.
            if (File.Exists(errorPreviewFilePath))
            {
                return errorPreviewFilePath;
            }

            // Null means the error image could not be provided for this size.
            return null;
        }

        /// <summary>
        /// Generates the file path of for a preview image provided by the client components.
        /// </summary>
        /// <param name="fileFingerprint">
        /// The fingerprint of the file.
        /// </param>
        /// <param name="pageIndex">
        /// The index of the page to preview.
        /// </param>
        /// <param name="standardPreviewSize">
        /// The size of the preview.
        /// </param>
        /// <returns>
        /// File path for  a preview image provided
        /// by the client components.
        /// </returns>
        private string PreviewFilePath(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            return this.PreviewFilePathForFile(fileFingerprint, pageIndex, Enum.GetName(typeof(LantavoStandardPreviewSize), standardPreviewSize));
        }

        /// <summary>
        /// Generates the file path of for a preview image provided by the client components.
        /// </summary>
        /// <param name="fileFingerprint">
        /// The fingerprint of the file.
        /// </param>
        /// <param name="pageIndex">
        /// The index of the page to preview.
        /// </param>
        /// <param name="previewSize">
        /// The size of the preview.
        /// </param>
        /// <returns>
        /// File path for  a preview image provided
        /// by the client components.
        /// </returns>
        private string PreviewFilePath(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize)
        {
            // Pixel-size previews are named by their dimensions, for example 800 by 600 gives
            // "800x600". They never share a file with a standard-size preview of the same page.
            return this.PreviewFilePathForFile(fileFingerprint, pageIndex, previewSize.Width + "x" + previewSize.Height);
        }

        /// <summary>
        /// Generates the file path of for a preview image provided by the client components.
        /// </summary>
        /// <param name="fileFingerprint">
        /// The fingerprint of the file.
        /// </param>
        /// <param name="pageIndex">
        /// The index of the page to preview.
        /// </param>
        /// <param name="sizeString">
        /// The description of the previews size.
        /// </param>
        /// <returns>
        /// File path for a preview image provided
        /// by the client components.
        /// </returns>
        private string PreviewFilePathForFile(string fileFingerprint, int pageIndex, string sizeString)
        {
            // The page index is joined to the fingerprint, for example "abc" and page 2 give
            // "abc_2".
            return this.PreviewFilePath(@"{0}_{1}".ToFormat(fileFingerprint, pageIndex), sizeString);
        }

        /// <summary>
        /// Generates the file path of for a preview image provided by the client components.
        /// </summary>
        /// <param name="imageString">
        /// The fingerprint of the file including market for the page to preview.
        /// </param>
        /// <param name="sizeString">
        /// The size of the preview. Expected so by this method.
        /// </param>
        /// <returns>
        /// File path for  a preview image provided
        /// by the client components.
        /// </returns>
        private string PreviewFilePath(string imageString, string sizeString)
        {
            // Name pattern: image string, underscore, size, then ".png", for example
            // "abc_2_Medium.png" or "abc_2_800x600.png".
            string fileName = imageString + "_" + sizeString + _imageExtension;
            return Path.Combine(_previewDirectoryPath, fileName);
        }

        /// <summary>
        /// Generates the file path of default preview image provided by the client components.
        /// </summary>
        /// <param name="standardPreviewSize">
        /// The size of the preview.
        /// </param>
        /// <returns>
        /// File path for default a preview image provided
        /// by the client components.
        /// </returns>
        private string DefaultPreviewFilePath(LantavoStandardPreviewSize standardPreviewSize)
        {
            return this.PreviewFilePath(@"{0}".ToFormat("DefaultPreview"), Enum.GetName(typeof(LantavoStandardPreviewSize), standardPreviewSize));
        }

        /// <summary>
        /// Generates the file path of the error preview image provided by the client components.
        /// </summary>
        /// <param name="standardPreviewSize">
        /// The size of the preview.
        /// </param>
        /// <returns>
        /// File path for the error preview image provided
        /// by the client components.
        /// </returns>
        private string ErrorPreviewFilePath(LantavoStandardPreviewSize standardPreviewSize)
        {
            return this.PreviewFilePath(@"{0}".ToFormat("ErrorPreview"), Enum.GetName(typeof(LantavoStandardPreviewSize), standardPreviewSize));
        }

        /// <summary>
        /// Makes a local request to the GraphicsEngine, which doesn't re request the preview through the
        /// network.
        /// </summary>
        /// <param name="customId">The custom ID / request ID.</param>
        /// <param name="fileDetail">The file detail.</param>
        /// <param name="pageIndex">The page index of the preview.</param>
        /// <param name="standardPreviewSize">The desired preview size.</param>
        /// <returns>True if the preview could be initiated.</returns>
        private bool RequestPreviewFromLocalGraphicsEngine(Guid customId, LantavoFileDetail fileDetail, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            LantavoClientPreviewManagerRequestCard requestCard;

            // Prepare the request card.
            if (this.TryGetRequestCard(customId, out requestCard))
            {
                // We may now use _graphicsCreationProvider, because this method is called only if there is an instance.
                _graphicsEngineProvider.CreatePreview(customId, fileDetail, pageIndex, requestCard.PreviewPath, standardPreviewSize, (success) => FinishPreviewRequest(requestCard, success));

                // The actual preview creation may fail later, but the initiation succeeded.
            }

            // This returns true even when no card is found, so DoRequestPreview does not finish
            // the request in that case.
            return true;
        }

        /// <summary>
        /// Makes a local request to the GraphicsEngine, which doesn't re request the preview through the
        /// network.
        /// </summary>
        /// <param name="customId">The custom ID / request ID.</param>
        /// <param name="fileDetail">The file detail.</param>
        /// <param name="pageIndex">The page index of the preview.</param>
        /// <param name="previewSizeWithScaling">The desired preview size.</param>
        /// <param name="filterContainer">List with output filters.</param>
        /// <returns>True if the preview could be initiated.</returns>
        private bool RequestPreviewTilesFromLocalGraphicsEngine(Guid customId, LantavoFileDetail fileDetail, int pageIndex, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            try
            {
                LantavoClientPreviewTileManagerRequestCard requestCard;

                // Prepare the request card.
                if (this.TryGetTileRequestCard(customId, out requestCard))
                {
                    foreach (var tile in requestCard.TilesWithCallbacks)
                    {
                        try
                        {
                            // The tile's output name is rewritten in place into a path inside the
                            // preview directory. The tile callbacks later receive this combined
                            // path, not the bare name.
                            tile.GffPreviewTile.UpdateOutputFileName(Path.Combine(_previewDirectoryPath, tile.GffPreviewTile.OutputFileName));
                        }
                        catch (ArgumentException exception)
                        {
                            LantavoTracer.TraceWarning("Can't send request for the tile preview, because the combined path contains invalid characters: First path = {0}; Second path = {1}", _previewDirectoryPath, tile.GffPreviewTile.OutputFileName);
                            LantavoTracer.TraceExceptionMessageAndType(exception);
                        }
                    }

                    // We may now use _graphicsCreationProvider, because this method is called only if there is an instance.
                    _graphicsEngineProvider.CreateTilePreview(
                        customId,
                        fileDetail,
                        pageIndex,
                        requestCard.TilesWithCallbacks.Select(x => x.GffPreviewTile),
                        previewSizeWithScaling,
                        filterContainer,
                        (success) => FinishPreviewRequest(
                            requestCard,
                            success));

                    // The actual preview creation may fail later, but the initiation succeeded.
                }

                return true;
            }
            catch (InvalidOperationException invalidOperationException)
            {
                LantavoTracer.TraceWarning(
                    "Could not start preview generation due to: \"{0}\".",
                    LantavoNewToolsPortable.MessageAndType(invalidOperationException));
                // Returning false makes DoRequestTilePreview finish the request as failed, which
                // calls every tile callback with false.
                return false;
            }
        }

        /// <summary>
        /// Cancels preview creation by request id if the graphics engine instance exists. Else the task is executed
        /// via the client's proxy.
        /// </summary>
        /// <param name="requestIds">The request ids to cancel.</param>
        private void CancelPreviewRequest(IEnumerable<Guid> requestIds)
        {
            if (_graphicsEngineProvider != null)
            {
                // This cancels through the engine whenever one is available, even if the requests
                // went to the proxy because CanDoPreviewInClient returned false.
                _graphicsEngineProvider.CancelPreviewCreation(requestIds);
            }
            else
            {
                _previewProxy.CancelPreviewCreation(requestIds);
            }
        }

        private void DeletePreviews(IEnumerable<string> fileFingerprints)
        {
            foreach (string fileFingerprint in fileFingerprints)
            {
                // The pattern "abc*.png" also matches any other file whose name starts with "abc",
                // including previews of a different fingerprint that shares this prefix.
                string filter = fileFingerprint + "*" + ".png";
                this.CleanUpDirectory(filter);
            }
        }

        #region Event Handling

        private void UnregisterJobItem(LantavoJobItem jobItem)
        {
            if (jobItem != null)
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)jobItem.JobFiles).CollectionChanged -= this.JobFiles_CollectionChanged;
            }
        }

        private void RegisterJobItem(LantavoJobItem jobItem)
        {
            if (jobItem != null)
            {
                ((System.Collections.Specialized.INotifyCollectionChanged)jobItem.JobFiles).CollectionChanged += this.JobFiles_CollectionChanged;
            }
        }

        [LantavoTraceEntryExit]
        private void GraphicsEngineController_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    case "GraphicsEngineProvider":
                        // The provider is refreshed when the controller announces a change. A null
                        // provider turns local rendering off and sends cancels to the proxy.
                        _graphicsEngineProvider = _graphicsEngineController.GraphicsEngineProvider;
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void JobItemsController_JobItemChanged(object sender, LantavoJobItemChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case LantavoJobItemChangedAction.ItemAdded:
                        if (e.NewJobItem != null)
                        {
                            this.RegisterJobItem(e.NewJobItem);
                        }
                        break;
                    case LantavoJobItemChangedAction.ItemRemoved:
                        if (e.OldJobItem != null)
                        {
                            this.UnregisterJobItem(e.OldJobItem);
                            // Previews are removed for every file of the job item that is removed.
                            // Job files without a file detail are skipped because they have no
                            // fingerprint.
                            this.DeletePreviews(e.OldJobItem.JobFiles.Where(x => x.FileDetail != null).Select(x => x.FileDetail.HashCode));
                        }
                        break;
                    case LantavoJobItemChangedAction.ItemChanged:
                        if (e.OldJobItem != null)
                        {
                            this.UnregisterJobItem(e.OldJobItem);
                            this.DeletePreviews(e.OldJobItem.JobFiles.Where(x => x.FileDetail != null).Select(x => x.FileDetail.HashCode));
                        }
                        // RegisterJobItem ignores null, so a change with no new item only
                        // unregisters the old one.
                        this.RegisterJobItem(e.NewJobItem);
                        break;
                    default:
                        LantavoTracer.TraceError(LantavoNewToolsPortable.ExceptionFormat("Unsupported job item change action {0}", e.Action));
                        break;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void JobFiles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    // Only Remove is handled. Replace and Reset leave the old preview files on
                    // disk.
                    this.DeletePreviews(e.OldItems.OfType<LantavoJobFile>().Where(x => x.FileDetail != null).Select(x => x.FileDetail.HashCode));
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        #endregion Event Handling

        private sealed class LantavoClientPreviewManagerRequestCard
        {
            /// <summary>
            /// Gets the identifier of the request.
            /// </summary>
            public Guid RequestId { get; private set; }

            /// <summary>
            /// Gets the aggregated path of the preview.
            /// </summary>
            public string PreviewPath { get; set; }

            /// <summary>
            /// Gets the callback to deliver the preview, if it is available.
            /// </summary>
            public Action<string> PreviewCallback { get; private set; }

            /// <summary>
            /// Gets the identifier of the preview.
            /// </summary>
            public string PreviewIdentifier { get; private set; }

            /// <summary>
            /// Gets the identifier to match the fingerprint of the referenced file with.
            /// </summary>
            public string FileIdentifier { get; private set; }

            /// <summary>
            /// Gets the index of the page to preview.
            /// </summary>
            public int PageIndex { get; private set; }

            [LantavoTraceEntryExit]
            public LantavoClientPreviewManagerRequestCard(string previewPath, Action<string> previewCallback, string fileIdentifier, int pageIndex)
            {
                if (previewPath == null)
                {
                    throw new ArgumentNullException("previewPath");
                }
                
                RequestId = Guid.NewGuid();
                PreviewPath = previewPath;
                PreviewCallback = previewCallback;
                // The identifier is the file name without its extension, for example
                // "abc_2_Medium" for "abc_2_Medium.png". Equal paths therefore share one lock and
                // one cache entry.
                PreviewIdentifier = System.IO.Path.GetFileNameWithoutExtension(previewPath);
                FileIdentifier = fileIdentifier;
                PageIndex = pageIndex;
            }
        }

        private sealed class LantavoClientPreviewTileManagerRequestCard
        {
            /// <summary>
            /// Gets the identifier of the request.
            /// </summary>
            public Guid RequestId { get; private set; }

            /// <summary>
            /// Gets the identifier of the preview.
            /// </summary>
            public string PreviewIdentifier { get; private set; }

            /// <summary>
            /// Gets the identifier to match the fingerprint of the referenced file with.
            /// </summary>
            public string FileIdentifier { get; private set; }

            /// <summary>
            /// Gets the index of the page to preview.
            /// </summary>
            public int PageIndex { get; private set; }

            /// <summary>
            /// Gets the tiles to preview together with their callbacks.
            /// </summary>
            public IEnumerable<LantavoGffPreviewTileWithCallback> TilesWithCallbacks { get; private set; }

            [LantavoTraceEntryExit]
            public LantavoClientPreviewTileManagerRequestCard(string fileIdentifier, int pageIndex, IEnumerable<LantavoGffPreviewTileWithCallback> tilesWithCallbacks)
            {
                if (tilesWithCallbacks == null)
                {
                    throw new ArgumentNullException("tilesWithCallbacks");
                }

                RequestId = Guid.NewGuid();
                // Each tile request gets a fresh random identifier, so tile requests never wait on
                // one another's preview lock.
                PreviewIdentifier = Guid.NewGuid().ToString();
                FileIdentifier = fileIdentifier;
                PageIndex = pageIndex;
                TilesWithCallbacks = tilesWithCallbacks;
            }
        }
    }
}
