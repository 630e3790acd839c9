/*
 * Manages page previews of files in the job queues. A request looks up a file by fingerprint,
 * builds a plain or tiled preview command for the graphics core and hands the resulting image
 * files to the requesting client through the file transfer manager. Each request is tracked by a
 * request card in a shared synchronized collection and by a lock keyed on the preview file path.
 * The lock is taken on a background task and released by the finished or error handler, or on
 * failure while the command is built. Removing a card cancels its request, because the progress
 * callback interrupts any command whose card is gone. Initialize must be called before the request
 * and delete methods, and orphaned previews are purged once all three job queues report
 * initialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Implements <see cref="ILantavoPreviewManager"/>.
    /// </summary>
    public sealed class LantavoPreviewManager : ILantavoPreviewManager
    {
        #region Private Fields

        /// <summary>
        /// Set once by Initialize; every public request, cancel and delete method throws
        /// InvalidOperationException while it is false.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Locks keyed by full preview file path. A lock is acquired on the background generation
        /// task and released in HandlePreviewCommandExecutingFinished, in
        /// HandlePreviewCommandExecutingError or in the catch block there, so it stays held across
        /// the whole graphics core run of that preview.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources", Justification = "Lock objects don't need to implement IDisposable.")]
        private readonly LantavoConcurrentLockCatalog<string> _previewLockCatalog = new LantavoConcurrentLockCatalog<string>();
        private readonly ILantavoFileDetailManager _fileDetailManager;
        private readonly ILantavoFileTransferManager _fileTransferManager;
        private ILantavoJobManager _jobManager;
        private ILantavoStampPresetProvider _stampPresetProvider;
        private readonly ILantavoGraphicsCoreCommandManager _graphicsCoreCommandManager;
        private readonly string _previewDirectoryPath;
        private readonly LantavoServerSetting _serverSetting;
        /// <summary>
        /// Maps each standard preview size to its pixel size, taken from the setting manager at
        /// construction; RequestStandardPreviewTransfer looks sizes up here.
        /// </summary>
        private readonly Dictionary<LantavoStandardPreviewSize, LantavoPixelSize> _previewSizeDictionary;

        /// <summary>
        /// Cards of requests that have not yet finished, failed or been cancelled. The progress
        /// handler interrupts any command whose card is no longer here, so removing a card is how a
        /// running preview is cancelled.
        /// </summary>
        private readonly SynchronizedCollection<LantavoPreviewManagerPreviewRequestCard> _previewRequests;

        /// <summary>
        /// Checked by the public methods and by the graphics core handlers; set by Dispose(bool)
        /// after the event handlers are detached.
        /// </summary>
        private bool _disposed;

        #endregion Private Fields

        #region Initialization

        /// <summary>
        /// Creates a new instance of the class
        /// </summary>
        /// <exception cref="ArgumentNullException">Any argument is a null reference.</exception>
        [Inject]
        public LantavoPreviewManager(ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager,
                                 ILantavoFileDetailManager fileDetailManager, ILantavoFileTransferManager fileTransferManager, ILantavoJobManager jobManager,
                                 ILantavoSettingManager settingManager, ILantavoStampPresetProvider stampPresetProvider)
        {
            // All six dependencies are required, and the checks run before any field is set or
            // event subscribed, so a failed construction leaves no handlers attached.
            if (graphicsCoreCommandManager == null) throw new ArgumentNullException("graphicsCoreCommandManager");
            if (fileDetailManager == null) throw new ArgumentNullException("fileDetailManager");
            if (fileTransferManager == null) throw new ArgumentNullException("fileTransferManager");
            if (settingManager == null) throw new ArgumentNullException("settingManager");
            if (jobManager == null) throw new ArgumentNullException("jobManager");
            if (stampPresetProvider == null) throw new ArgumentNullException("stampPresetProvider");

            _graphicsCoreCommandManager = graphicsCoreCommandManager;
            _fileDetailManager = fileDetailManager;
            _fileTransferManager = fileTransferManager;
            _serverSetting = settingManager.ServerSetting;
            _jobManager = jobManager;
            _stampPresetProvider = stampPresetProvider;

            _previewSizeDictionary = settingManager.StandardPreviewSizeDictionary;

            // Read once here and then used for every preview path, every directory enumeration and
            // every tile output location.
            _previewDirectoryPath = _serverSetting.PreviewDirectory;

            // The graphics core events drive completion: the finished and error handlers deliver
            // or drop the result and release the path lock taken when the command was built.
            _graphicsCoreCommandManager.ExecutingCommandFinished += GraphicsCoreCommandManager_ExecutingCommandFinished;
            _graphicsCoreCommandManager.ExecutingCommandError += GraphicsCoreCommandManager_ExecutingCommandError;

            // Job manager events trigger cleanup: deleted job items remove their previews, and
            // each queue-initialized event retries the orphan purge, which runs only once all
            // three queues are initialized.
            _jobManager.JobItemsDeleted += JobManager_JobItemsDeleted;
            _jobManager.PendingQueueInitialized += JobManager_PendingQueueInitialized;
            _jobManager.HistoryQueueInitialized += JobManager_HistoryQueueInitialized;
            _jobManager.StoredQueueInitialized += JobManager_StoredQueueInitialized;

            _previewRequests = new SynchronizedCollection<LantavoPreviewManagerPreviewRequestCard>();
        }

        #endregion Initialization

        #region ILantavoPreviewManager

        /// <summary>
        /// <para>
        /// Adds a preview transfer request for the desired standard <paramref name="standardPreviewSize"/> generation of a page of a file specified by its <paramref name="fileFingerprint"/>. 
        /// </para>
        /// <para>
        /// The <paramref name="fileFingerprint"/> is taken from the queue entry for a Pendingjobs file. 
        /// The specified <paramref name="pageIndex"/> indicates the demanded page.
        /// When the preview is generated and transferred by the FileTransferManager, the specified <paramref name="clientId"/>
        /// and <paramref name="customId"/> are used to schedule the preview for transfer correctly to the requesting client.
        /// </para>
        /// </summary>
        /// <param name="fileFingerprint">The fileFingerprint to request preview transfer for.</param>
        /// <param name="pageIndex">The index of the page to request preview transfer for.</param>
        /// <param name="customId">The id used to identify preview messages at Server and UI.</param>
        /// <param name="clientId">The id of the connection-client that requested the preview.</param>
        /// <param name="standardPreviewSize">The size enum of the preview to request transfer for.</param>
        /// <returns>If the preview for this fingerprint and page index is available. This is the case if
        /// <list type="bullet">
        /// <item>a matching job queue entry is transferred to history or held queue.</item>
        /// <item>a preview has created before for this fingerprint and page index.</item>
        /// </list>
        /// </returns>
        /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
        [LantavoTraceEntryExit]
        public bool RequestStandardPreviewTransfer(Guid clientId, Guid? customId, string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize)
        {
            // Checks run in this order: disposal, then initialization, then the argument. Only
            // None is rejected explicitly; any other size missing from the dictionary makes the
            // lookup below throw KeyNotFoundException.
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!_initialized) throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            if (standardPreviewSize == LantavoStandardPreviewSize.None) throw new ArgumentOutOfRangeException("standardPreviewSize");

            // Returns true once the request is accepted, meaning the fingerprint resolved to a
            // file detail and the page index has a page detail. Generation and transfer then
            // continue on a background task, so true does not mean the preview file exists yet.
            return RequestPreviewTransfer(fileFingerprint, pageIndex, _previewSizeDictionary[standardPreviewSize], customId, clientId);
        }

        /// <summary>
        /// Adds a preview transfer request for a custom <paramref name="previewSize"/> generation of a page of a file specified by its <paramref name="fileFingerprint"/>.
        /// The <paramref name="fileFingerprint"/> is taken from the queue entry for a Pendingjobs file.
        /// The specified <paramref name="pageIndex"/> indicates which page.
        /// When the preview is generated and transferred by the FileTransferManager, the specified <paramref name="clientId"/>
        /// and <paramref name="customId"/> are used to schedule the preview for transfer correctly to the requesting client.
        /// </summary>
        /// <param name="fileFingerprint">The fileFingerprint to request preview transfer for.</param>
        /// <param name="pageIndex">The index of the page to request preview transfer for.</param>
        /// <param name="customId">The id used to identify preview messages at Server and UI.</param>
        /// <param name="clientId">The id of the connection-client that requested the preview.</param>
        /// <param name="previewSize">The size of the preview to request transfer for.</param>
        /// <returns>If the preview for this fingerprint and page index is available. This is the case if
        /// <list type="bullet">
        /// <item>a matching job queue entry is transferred to history or held queue.</item>
        /// <item>a preview has created before for this fingerprint and page index.</item>
        /// </list>
        /// </returns>
        /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
        [LantavoTraceEntryExit]
        public bool RequestCustomPreviewTransfer(Guid clientId, Guid? customId, string fileFingerprint, int pageIndex, LantavoPixelSize previewSize)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!_initialized) throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            // Only the size object is checked here. RequestPreviewTransfer checks the fingerprint
            // and page index and returns false if either one does not resolve.
            if (previewSize == null) throw new ArgumentNullException("previewSize");
            return RequestPreviewTransfer(fileFingerprint, pageIndex, previewSize, customId, clientId);
        }

        /// <summary>
        /// <para>
        /// Tiles the specified <paramref name="previewSize"/> generation of a page of a file specified by its <paramref name="fileFingerprint"/>. 
        /// </para>
        /// <para>
        /// The <paramref name="fileFingerprint"/> is taken from the queue entry for a Pendingjobs file. 
        /// The specified <paramref name="pageIndex"/> indicates the demanded page.
        /// When the preview is generated and transferred by the FileTransferManager, the specified <paramref name="clientId"/>
        /// and <paramref name="customId"/> are used to schedule the preview for transfer correctly to the requesting client.
        /// </para>
        /// </summary>

        public bool RequestTilePreviewTransfer(Guid clientId, Guid? customId, string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!_initialized) throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            // tiles and filterContainer are passed on unchecked. A null filterContainer gives no
            // stamp, no HPGL or PS settings and the CMYK color space in the built command.
            if (previewSizeWithScaling == null) throw new ArgumentNullException("previewSizeWithScaling");

            return RequestTilePreviewTransfer(fileFingerprint, pageIndex, customId, clientId, tiles, previewSizeWithScaling, filterContainer);
        }

        /// <summary>
        /// Removes pending preview requests specified by their id from the GFF-IPC-Client queue.
        /// </summary>
        /// <param name="requestIds">Ids of preview requests to remove from the queue.</param>
        /// <exception cref="ArgumentNullException"><paramref name="requestIds"/> is a null reference.</exception>
        /// <exception cref="InvalidOperationException">This <see cref="System.Object.GetType">Type</see> is not initialized.</exception>
        /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
        [LantavoTraceEntryExit]
        public void CancelPreviewCreation(IEnumerable<Guid> requestIds)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!_initialized) throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            if (requestIds == null) throw new ArgumentNullException("requestIds");

            // ToList fixes the set of cards while commands are cleared and cards are removed
            // below. Cards without a CustomId never match, so they cannot be cancelled here.
            var requestCards = _previewRequests.Where(x => x.CustomId != null && requestIds.Contains(x.CustomId.Value)).ToList();

            // Matches queued commands of type Preview whose Tag is one of the selected cards. A
            // Tag that is not a card becomes null through the "as" cast and matches nothing.
            Func<LantavoGffCommand, bool> previewMatchingPredicate = s => s.CommandType == LantavoGffCommandType.Preview && requestCards.Contains(s.CommandParameter.Tag as LantavoPreviewManagerPreviewRequestCard);
            var clearedCommandsCount = _graphicsCoreCommandManager.ClearAllCommands(previewMatchingPredicate);

            // Removing the cards also reaches commands that are already running: their next
            // progress callback finds the card missing and sets DoInterrupt.
            foreach (var requestCard in requestCards)
            {
                RemovePreviewRequestCard(requestCard);
            }

            // The count is the value returned by ClearAllCommands; the cards removed above are not
            // counted.
            LantavoTracer.TraceInfo("Removed {0} pending preview requests from GFF queue", clearedCommandsCount);
        }

        /// <summary>
        /// Removes the previews of the specified file fingerprints from the preview folder.
        /// </summary>
        /// <param name="fileFingerprints">The collection of file fingerprints to delete the previews for.</param>
        /// <exception cref="ArgumentNullException"><paramref name="fileFingerprints"/> is a null reference.</exception>
        /// <exception cref="InvalidOperationException">This <see cref="System.Object.GetType">Type</see> is not initialized.</exception>
        /// <exception cref="ObjectDisposedException">The current instance has been disposed.</exception>
        [LantavoTraceEntryExit]
        public void DeletePreviews(IEnumerable<string> fileFingerprints)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (!_initialized) throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
            if (fileFingerprints == null) throw new ArgumentNullException("fileFingerprints");

            foreach (var fileFingerprint in fileFingerprints)
            {
                // The pattern, the fingerprint followed by '*.*', matches every file that starts
                // with the fingerprint, so all pages and sizes go at once. For example, 'ab12'
                // matches both 'ab12_0_800x600.png' and 'ab12_3_200x150.png'.
                foreach (var fileName in Directory.EnumerateFiles(_previewDirectoryPath, fileFingerprint.ToString() + "*.*"))
                {
                    try
                    {
                        // The history queue's secure shredding setting decides whether files are
                        // shredded. Only LantavoOperationFailedException is caught, so a file that
                        // fails to delete is traced and the loop moves on; other exception types
                        // leave the method.
                        LantavoNewTools.SecureOrNormalDeleteFile(fileName, _serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
                    }
                    catch (LantavoOperationFailedException lantavoOperationFailedException)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(lantavoOperationFailedException.InnerException ?? lantavoOperationFailedException, "Error deleting file {0}", fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Immediately initializes this instance, giving it a chance to start e.g. worker threads 
        /// before it is used.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This instance has already been initialized.
        /// </exception>
        [LantavoTraceEntryExit]
        public void Initialize()
        {
            // A second call throws. The initialization check comes before the disposal check, so
            // an instance that is both initialized and disposed reports InvalidOperationException.
            if (_initialized) throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, GetType().FullName));
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            _initialized = true;

            // Purges orphaned previews now if the job manager already has all three queues
            // initialized; otherwise the queue-initialized handlers do it once the last queue is
            // ready.
            TryDeleteAllPreviews(true);
        }

        #endregion ILantavoPreviewManager

        #region Private Methods

        /// <summary>
        /// Runs DeleteAllPreviews only when the pending, history and stored queues are all
        /// initialized, because a fingerprint missing from the collected list makes its previews
        /// count as orphaned. It does not check _initialized, so the queue events can run the purge
        /// before Initialize.
        /// </summary>
        private void TryDeleteAllPreviews(bool orphanedOnly)
        {
            if (_jobManager.IsPendingQueueInitialized && _jobManager.IsHistoryQueueInitialized && _jobManager.IsStoredQueueInitialized)
                DeleteAllPreviews(orphanedOnly);
        }

        /// <summary>
        /// Shared by the standard and custom requests. A null file detail for the fingerprint
        /// yields false, and so does an ArgumentOutOfRangeException from the synchronous page check
        /// in DoPreviewGenerationAsynchronously. Exceptions raised later on the background task are
        /// not seen here.
        /// </summary>
        private bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize, Guid? customId, Guid clientId)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            var fileDetail = _fileDetailManager.GetFileDetailByFingerprint(fileFingerprint);

            var result = fileDetail != null;
            if (!result)
                LantavoTracer.TraceInfo("Transfer not started because the fingerprint is not available.");
            else
            {
                try
                {
                    DoPreviewGenerationAsynchronously(fileDetail, pageIndex, previewSize, customId, clientId);
                }
                catch (ArgumentOutOfRangeException)
                {
                    result = false;
                    LantavoTracer.TraceInfo("Transfer not started because the page index is out of range.");
                }
            }
            return result;
        }

        /// <summary>
        /// Tiled counterpart of RequestPreviewTransfer with the same outcomes: false for an unknown
        /// fingerprint or for a page index without a page detail, and true once the background task
        /// has been started.
        /// </summary>
        private bool RequestTilePreviewTransfer(string fileFingerprint, int pageIndex, Guid? customId, Guid clientId, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            var fileDetail = _fileDetailManager.GetFileDetailByFingerprint(fileFingerprint);

            var result = fileDetail != null;
            if (!result)
                LantavoTracer.TraceInfo("Transfer not started because the fingerprint is not available.");
            else
            {
                try
                {
                    DoTilePreviewGenerationAsynchronously(fileDetail, pageIndex, customId, clientId, tiles, previewSizeWithScaling, filterContainer);
                }
                catch (ArgumentOutOfRangeException)
                {
                    result = false;
                    LantavoTracer.TraceInfo("Transfer not started because the page index is out of range.");
                }
            }
            return result;
        }

        /// <summary>
        /// Validates on the calling thread, then does the rest on a thread pool task: it registers
        /// a request card, takes the path lock, builds the preview command and either queues it or,
        /// when the PNG is already on disk, reports it finished at once. Because the page check
        /// runs before the task starts, an invalid index reaches the caller as
        /// ArgumentOutOfRangeException.
        /// </summary>
        [LantavoTraceEntryExit]
        private void DoPreviewGenerationAsynchronously(LantavoFileDetail fileDetail, int pageIndex, LantavoPixelSize previewSize, Guid? customId, Guid clientId)
        {
            if (fileDetail == null) throw new ArgumentNullException("fileDetail");
            if (previewSize == null) throw new ArgumentNullException("previewSize");

            var pageDetail = fileDetail.GetPageDetailByIndex(pageIndex);
            if (pageDetail == null) throw new ArgumentOutOfRangeException("pageIndex");

            Task.Factory.StartNew(() =>
            {
                // The card is added before the lock is taken, so a cancel that arrives while this
                // task waits for the lock already finds and removes it.
                var previewMgrRequestCard = new LantavoPreviewManagerPreviewRequestCard(fileDetail.HashCode, pageIndex, previewSize, customId, clientId);
                _previewRequests.Add(previewMgrRequestCard);

                // The lock key is the preview file path, so requests for the same fingerprint,
                // page and pixel size share one lock whichever client sent them.
                var previewFilePath = PreviewFilePath(fileDetail.HashCode, pageIndex, previewSize);
                try
                {
                    _previewLockCatalog.AcquireLock(previewFilePath);

                    LantavoResolution previewResolution = GetPreviewResolution(previewSize, pageDetail);

                    // The card travels as the command's Tag, and the finished, error and progress
                    // handlers cast it back to find the request, the path and the client. The
                    // source rectangle covers the whole page in millimetres.
                    var commandParameterPreview = new LantavoGffCommandParameterPreview(LantavoGffCommandPriority.ClientHigherPriority,
                                                                                   fileDetail.FilePoolFileName,
                                                                                   fileDetail.FileType,
                                                                                   fileDetail.ImageDataFormat,
                                                                                   pageIndex,
                                                                                   new LantavoMillimeterRectangle(0, 0,
                                                                                                            pageDetail.Size.Width,
                                                                                                            pageDetail.Size.Height),
                                                                                   previewMgrRequestCard,
                                                                                   previewSize.Width,
                                                                                   previewSize.Height,
                                                                                   previewFilePath,
                                                                                   previewResolution,
                                                                                   new EventHandler<LantavoExecutingCommandProgressEventArgs>(GraphicsCoreInstance_Progress));

                    // When the PNG already exists, nothing is queued. FakePreviewGeneration runs
                    // the finished path on a new task, which still transfers the file to the
                    // client, removes the card and releases the lock.
                    if (!File.Exists(previewFilePath))
                    {
                        //enqueue generation of preview
                        LantavoTracer.TraceInfo("Enqueuing preview generation for file '{1}'. [ID '{0}']", customId, commandParameterPreview.InputFile);
                        _graphicsCoreCommandManager.AddCommandFromParameter(commandParameterPreview);
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Simulating PreviewGeneration for file '{1}'. [ID '{0}']", customId, commandParameterPreview.InputFile);
                        Task.Factory.StartNew(() => FakePreviewGeneration(commandParameterPreview));
                    }
                }
                catch (Exception exception)
                {
                    // Releases the path lock on any failure inside this task, then traces it. The
                    // rethrow ends only this task with the exception, because the caller has
                    // already received true.
                    _previewLockCatalog.ReleaseLock(previewFilePath);
                    LantavoTracer.TraceException(exception);
                    throw;
                }
            });
        }

        /// <summary>
        /// Same flow as DoPreviewGenerationAsynchronously, but for a tiled preview. The card and
        /// the path lock use the target size of previewSizeWithScaling, so a tiled request and a
        /// plain one with the same pixel size share a lock key.
        /// </summary>
        [LantavoTraceEntryExit]
        private void DoTilePreviewGenerationAsynchronously(LantavoFileDetail fileDetail, int pageIndex, Guid? customId, Guid clientId, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer)
        {
            if (fileDetail == null) throw new ArgumentNullException("fileDetail");
            var pageDetail = fileDetail.GetPageDetailByIndex(pageIndex);
            if (pageDetail == null) throw new ArgumentOutOfRangeException("pageIndex");

            Task.Factory.StartNew(() =>
            {
                var previewMgrRequestCard = new LantavoPreviewManagerPreviewRequestCard(fileDetail.HashCode, pageIndex, previewSizeWithScaling.TargetSize, customId, clientId);
                _previewRequests.Add(previewMgrRequestCard);

                var previewFilePath = PreviewFilePath(fileDetail.HashCode, pageIndex, previewSizeWithScaling.TargetSize);
                try
                {
                    _previewLockCatalog.AcquireLock(previewFilePath);

                    LantavoResolution previewResolution = GetPreviewResolution(previewSizeWithScaling.TargetSize, pageDetail);
                    // Null when no filter container was given; otherwise the container adjusts the
                    // stamp through the stamp preset provider.
                    var stampSetting = filterContainer?.AdjustStampForPreview(_stampPresetProvider);

                    // The color space is RGB only when the container's print quality setting says
                    // RGB; a missing container or setting falls back to CMYK. The typed null casts
                    // fix the parameter types for overload resolution.
                    var command = new LantavoGffCommandParameterPreviewTiles(
                        LantavoGffCommandPriority.ClientHigherPriority,
                        fileDetail.FilePoolFileName,
                        fileDetail.FileType,
                        filterContainer?.PrintQualitySetting?.ColorManagementColorSpace == LantavoColorManagementColorSpace.RGB ? LantavoColorManagementColorSpace.RGB : LantavoColorManagementColorSpace.CMYK,
                        fileDetail.ImageDataFormat,
                        pageIndex,
                        new LantavoMillimeterRectangle(0,
                                                   0,
                                                   pageDetail.Size.Width,
                                                   pageDetail.Size.Height),
                        previewMgrRequestCard,
                        previewSizeWithScaling.TargetSize.Width,
                        previewSizeWithScaling.TargetSize.Height,
                        tiles,
                        previewResolution,
                        new EventHandler<LantavoExecutingCommandProgressEventArgs>(GraphicsCoreInstance_Progress),
                        new LantavoResolution(96),
                        filterContainer?.HpglSetting,
                        filterContainer?.PsSetting,
                        _serverSetting.SystemSetting.FileFormatSetting,
                       stampSetting,
                        (LantavoMillimeterSize)null,
                        LantavoColorMode.FullColor,
                        pageDetail.ScanPassCache,
                        (LantavoIccContainer)null,
                        (LantavoScanQualitySetting)null,
                        (LantavoPrintQualitySetting)null,
                        1.0,
                        1.0
                    );

                    // Tile files named without a folder are written to the preview folder, from
                    // where they are handed to the client. A tiled preview is queued only when one of
                    // its tile files does not exist yet; otherwise the files are handed over as they are.
                    command.Tiles.ForEach(x => x.UpdateOutputFileName(Path.Combine(_previewDirectoryPath, x.OutputFileName)));
                    if (!command.Tiles.All(x => File.Exists(x.OutputFileName)))
                    {
                        //enqueue generation of preview
                        LantavoTracer.TraceInfo("Starting PreviewGeneration for file '{1}'. [ID '{0}']", customId, command.InputFile);
                        _graphicsCoreCommandManager.AddCommandFromParameter(command);
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Simulating PreviewGeneration for file '{1}'. [ID '{0}']", customId, command.InputFile);
                        // FakePreviewGeneration receives the tile command, so the finished handler
                        // hands over every tile file instead of the single PNG path.
                        Task.Factory.StartNew(() => FakePreviewGeneration(command));
                    }
                }
                catch (Exception exception)
                {
                    // Same failure handling as for the plain preview: release the path lock, trace
                    // the exception and end only this task with it.
                    _previewLockCatalog.ReleaseLock(previewFilePath);
                    LantavoTracer.TraceException(exception);
                    throw;
                }
            });
        }

        /// <summary>
        /// Raster pages keep their own stored resolution. For other pages, the larger of the two
        /// per-axis values from FromMillimeterToDpi is used, with a floor of 72: values 60 and 50
        /// give 72, and values 96 and 110 give 110.
        /// </summary>
        private static LantavoResolution GetPreviewResolution(LantavoPixelSize previewSize, LantavoPageDetail pageDetail)
        {
            LantavoResolution previewResolution;
            var pageDetailRaster = pageDetail as LantavoRasterPageDetail;
            if (pageDetailRaster != null)
            {
                previewResolution = pageDetailRaster.Resolution;
            }
            else
            {
                var horizontalDpi = pageDetail.Size.Width.FromMillimeterToDpi(previewSize.Width);
                var verticalDpi = pageDetail.Size.Height.FromMillimeterToDpi(previewSize.Height);
                previewResolution = new LantavoResolution(Math.Max(Math.Max(horizontalDpi, verticalDpi), 72));
            }
            return previewResolution;
        }

        /// <summary>
        /// Builds '&lt;fingerprint&gt;_&lt;page&gt;_&lt;width&gt;x&lt;height&gt;.png' in the
        /// preview directory; for example, fingerprint 'ab12', page 2 and 800 by 600 give
        /// 'ab12_2_800x600.png'. The same name serves as the lock key and as the file the finished
        /// handler transfers, so every caller must build it from the same fingerprint, page and
        /// size.
        /// </summary>
        private string PreviewFilePath(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize)
        {
            var previewFileName = fileFingerprint + "_" + pageIndex + "_" + previewSize.Width + "x" + previewSize.Height + ".png";
            return Path.Combine(_previewDirectoryPath, previewFileName);
        }

        /// <summary>
        /// Used when the output already exists. It calls the finished handler directly, with no
        /// graphics core run, so transfer, card removal and lock release happen as they would after
        /// a real run.
        /// </summary>
        [LantavoTraceEntryExit]
        private void FakePreviewGeneration(LantavoGffCommandParameterExtended commandParameterPreview)
        {
            HandlePreviewCommandExecutingFinished(commandParameterPreview);
        }

        /// <summary>
        /// Moves the graphics core log into the debug folder when both a log path and a debug path
        /// are set and the log exists. The new name comes from the input file, page, size and
        /// outcome, e.g. 'Preview a.pdf #0 800x600 px (success).txt'. An existing file of that name
        /// is deleted first, since File.Move does not overwrite. Returns the new path, or an empty
        /// string when nothing was moved.
        /// </summary>
        [LantavoTraceEntryExit]
        private string StoreGffLogFile(string logFile, string inputFileName, bool success, LantavoPreviewManagerPreviewRequestCard requestCard)
        {
            var graphicsEngineDebugPath = _serverSetting.GraphicsEngineDebugPath;
            var result = string.Empty;
            if (!string.IsNullOrEmpty(logFile) && !string.IsNullOrEmpty(graphicsEngineDebugPath))
            {
                if (File.Exists(logFile))
                {
                    if (!Directory.Exists(graphicsEngineDebugPath))
                        Directory.CreateDirectory(graphicsEngineDebugPath);

                    string stateText = String.Empty;
                    if (success)
                        stateText = "success";
                    else
                        stateText = "failed";

                    result = Path.Combine(graphicsEngineDebugPath, String.Format(CultureInfo.InvariantCulture, "Preview {0} #{1} {2}x{3} px ({4}).txt", Path.GetFileName(inputFileName), requestCard.PageIndex, requestCard.PreviewSize.Width, requestCard.PreviewSize.Height, stateText));
                    if (File.Exists(result))
                    {
                        File.Delete(result);
                    }
                    File.Move(logFile, result);
                }
                else
                {
                    // A log path was given but no such file exists; this is traced, and the method
                    // returns an empty string.
                    LantavoTracer.TraceThisCannotHappen("Gff log file {0} not found", logFile);
                }
            }
            return result;
        }

        /// <summary>
        /// With orphanedOnly true, it keeps every file whose name starts, ignoring case, with a
        /// fingerprint referenced by a pending, finished or stored job, and deletes the rest. With
        /// false, the fingerprint list stays empty and every file in the preview directory is
        /// deleted.
        /// </summary>
        [LantavoTraceEntryExit]
        private void DeleteAllPreviews(bool orphanedOnly)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);

            var jobFileFingerprints = new List<string>();
            if (orphanedOnly)
            {
                var jobFileSubsets = new List<LantavoJobFileSubset>();
                // Fingerprints from all jobs are gathered and de-duplicated; for example, two jobs
                // that both use file 'ab12' contribute 'ab12' once.
                jobFileSubsets.AddRange(_jobManager.ClonedPendingJobs?.SelectMany(x => x.JobFileSubsets));
                jobFileSubsets.AddRange(_jobManager.ClonedAllFinishedJobs?.SelectMany(x => x.JobFileSubsets));
                jobFileSubsets.AddRange(_jobManager.ClonedStoredJobs?.SelectMany(x => x.JobFileSubsets));
                jobFileFingerprints.AddRange(jobFileSubsets.Select(x => x.FileFingerprint).Distinct());
            }

            // Every file in the directory is a candidate, not only PNG previews, so tile outputs
            // and anything else placed there follow the same prefix rule.
            var fileNames = Directory.EnumerateFiles(_previewDirectoryPath);
            var deletedPreviewFilesCount = 0;
            foreach (var fileName in fileNames)
            {
                var previewFileName = Path.GetFileName(fileName);
                // Prefix test example: with fingerprint 'ab12' kept, 'AB12_0_800x600.png' survives
                // and 'cd34_1_200x150.png' is deleted. A failing delete is traced and not counted,
                // and the loop goes on.
                if (!jobFileFingerprints.Any(x => previewFileName.StartsWith(x, StringComparison.OrdinalIgnoreCase)))
                {
                    try
                    {
                        LantavoNewTools.SecureOrNormalDeleteFile(fileName, _serverSetting.SystemSetting.HistoryQueueSetting.SecureFileShredding);
                        deletedPreviewFilesCount++;
                    }
                    catch (LantavoOperationFailedException lantavoOperationFailedException)
                    {
                        LantavoTracer.TraceExceptionMessageAndType(lantavoOperationFailedException.InnerException ?? lantavoOperationFailedException, "Error deleting file {0}", fileName);
                    }
                }
            }

            LantavoTracer.TraceInfo("Deleted {0} orphaned preview files out of {1} previews", deletedPreviewFilesCount, fileNames.Count());
        }

        /// <summary>
        /// Completion path for both real and simulated runs: it removes the card, hands each output
        /// file to the requesting client, archives the log and in all cases releases the path lock.
        /// The lock key is rebuilt from the card exactly as when the lock was acquired.
        /// </summary>
        private void HandlePreviewCommandExecutingFinished(LantavoGffCommandParameterExtended commandParameterPreview)
        {
            if (commandParameterPreview == null) return;

            var previewMgrRequestCard = ((LantavoPreviewManagerPreviewRequestCard)commandParameterPreview.Tag);
            var previewFilePath = PreviewFilePath(previewMgrRequestCard.FileFingerprint, previewMgrRequestCard.PageIndex, previewMgrRequestCard.PreviewSize);
            try
            {
                _previewRequests.Remove(previewMgrRequestCard);

                // An empty client id means no client gets the files; the card is still removed and
                // the lock still released.
                if (previewMgrRequestCard.ClientId != Guid.Empty)
                {
                    // A tiled preview hands each of its tile files to the client.
                    foreach (var outputFile in (commandParameterPreview as LantavoGffCommandParameterPreviewTiles)?.Tiles.Select(x => x.OutputFileName) ?? new[] { previewFilePath })
                    {
                        var fileInfo = new LantavoFileInfo(outputFile, previewMgrRequestCard.FileFingerprint);
                        // Each file is passed with the file's fingerprint and the request's custom
                        // id, so the client can match each download to its request.
                        _fileTransferManager.InitiateFileInteraction(previewMgrRequestCard.ClientId, previewMgrRequestCard.CustomId, LantavoInteractionCategory.GffPreviewDownloadFromServer, fileInfo, null, null);
                    }
                }

                // Always archived as a success, including for simulated runs; StoreGffLogFile does
                // nothing when the command carries no log path.
                StoreGffLogFile(commandParameterPreview.LogFile, Path.GetFileName(commandParameterPreview.InputFile), true, ((LantavoPreviewManagerPreviewRequestCard)commandParameterPreview.Tag));
            }
            finally
            {
                _previewLockCatalog.ReleaseLock(previewFilePath);
            }
        }

        private void HandlePreviewCommandExecutingError(LantavoGffCommandParameterExtended commandParameterPreview)
        {
            // The handlers receive the parameter through "as" casts, so any command other than a
            // preview or tiled preview arrives as null and is ignored here.
            if (commandParameterPreview == null) return;

            // Error path: it drops the card, so a later progress callback for the same command
            // interrupts it, archives the log marked as failed and always releases the path lock.
            // No file is transferred to the client.
            var previewMgrRequestCard = ((LantavoPreviewManagerPreviewRequestCard)commandParameterPreview.Tag);
            var previewFilePath = PreviewFilePath(previewMgrRequestCard.FileFingerprint, previewMgrRequestCard.PageIndex, previewMgrRequestCard.PreviewSize);
            try
            {
                LantavoTracer.TraceWarning("Not yet really implemented!");
                RemovePreviewRequestCard(previewMgrRequestCard);
                StoreGffLogFile(commandParameterPreview.LogFile, Path.GetFileName(commandParameterPreview.InputFile), false, ((LantavoPreviewManagerPreviewRequestCard)commandParameterPreview.Tag));
            }
            finally
            {
                _previewLockCatalog.ReleaseLock(previewFilePath);
            }
        }

        private void RemovePreviewRequestCard(LantavoPreviewManagerPreviewRequestCard previewRequestCard)
        {
            _previewRequests.Remove(previewRequestCard);
        }

        #endregion Private Methods

        #region Event Handler

        /// <summary>
        /// Each of the three queue-initialized handlers retries the orphan purge, but only the call
        /// made after the last queue is ready passes the check in TryDeleteAllPreviews. Exceptions
        /// are traced and not passed back to the job manager.
        /// </summary>
        private void JobManager_HistoryQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                TryDeleteAllPreviews(true);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void JobManager_StoredQueueInitialized(object sender, EventArgs e)
        {
            try
            {
                TryDeleteAllPreviews(true);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        private void JobManager_PendingQueueInitialized(object sender, EventArgs e)
        {
            try

            {
                TryDeleteAllPreviews(true);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Deletes the previews of every file fingerprint in the deleted job items. Before
        /// Initialize, DeletePreviews throws InvalidOperationException, which is traced here like
        /// any other failure.
        /// </summary>
        private void JobManager_JobItemsDeleted(object sender, LantavoJobItemSubsetsEventArgs e)
        {
            try
            {
                // The query is lazy and is evaluated inside DeletePreviews; a fingerprint listed
                // twice finds no files on its second pass.
                var fileFingerprints = e.JobItemSubsets.SelectMany(y => y.JobFileSubsets).Select(x => x.FileFingerprint);
                DeletePreviews(fileFingerprints);
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// After disposal, completion events are only traced at debug level, and the card and lock
        /// are left as they are. Otherwise the parameter goes to
        /// HandlePreviewCommandExecutingFinished, and any exception is traced rather than rethrown
        /// to the command manager.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreCommandManager_ExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                if (_disposed)
                {
                    LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(new ObjectDisposedException(GetType().FullName)));
                }
                else
                {
                    HandlePreviewCommandExecutingFinished(e.CommandParameter as LantavoGffCommandParameterPreview ?? (LantavoGffCommandParameterExtended)(e.CommandParameter as LantavoGffCommandParameterPreviewTiles));
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Same structure as the finished handler, but it routes to
        /// HandlePreviewCommandExecutingError.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreCommandManager_ExecutingCommandError(object sender, LantavoExecutingCommandEventArgs e)
        {
            try
            {
                if (_disposed)
                {
                    LantavoTracer.TraceDebug(LantavoNewToolsPortable.MessageAndType(new ObjectDisposedException(GetType().FullName)));
                }
                else
                {
                    HandlePreviewCommandExecutingError(e.CommandParameter as LantavoGffCommandParameterPreview ?? (LantavoGffCommandParameterExtended)(e.CommandParameter as LantavoGffCommandParameterPreviewTiles));
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Cancellation point for running commands. For a plain or tiled preview parameter whose
        /// card is no longer in _previewRequests, it sets DoInterrupt so the graphics core can stop
        /// the run. Cards are removed by CancelPreviewCreation and by the finished and error
        /// handlers.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreInstance_Progress(object sender, LantavoExecutingCommandProgressEventArgs eventArgs)
        {
            try
            {
                // A missing argument or command parameter is traced and ignored.
                if (eventArgs?.CommandParameter == null)
                {
                    LantavoTracer.TraceThisCannotHappen("There's an result that cannot be forwarded. Can this happen?");
                    return;
                }

                LantavoGffCommandParameterPreview commandParameterPreview;
                LantavoGffCommandParameterPreviewTiles commandParameterPreviewTile;
                if ((commandParameterPreview = eventArgs.CommandParameter as LantavoGffCommandParameterPreview) != null)
                {
                    var previewCommandCard = (LantavoPreviewManagerPreviewRequestCard)commandParameterPreview.Tag;
                    if (!_previewRequests.Contains(previewCommandCard))
                    {
                        eventArgs.DoInterrupt = true;
                        LantavoTracer.TraceInfo("Canceling preview GFF call with id {0}", previewCommandCard.CustomId);
                    }
                }
                else if ((commandParameterPreviewTile = eventArgs.CommandParameter as LantavoGffCommandParameterPreviewTiles) != null)
                {
                    var previewCommandCard = (LantavoPreviewManagerPreviewRequestCard)commandParameterPreviewTile.Tag;
                    if (!_previewRequests.Contains(previewCommandCard))
                    {
                        eventArgs.DoInterrupt = true;
                        LantavoTracer.TraceInfo("Canceling tiled preview GFF call with id {0}", previewCommandCard.CustomId);
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        #endregion Event Handler

        #region Dispose

        /// <summary>
        /// Detaches the six handlers that the constructor attached, disposes the lock catalog only
        /// when called with disposing true, and marks the instance disposed. A second call does
        /// nothing.
        /// </summary>
        [LantavoTraceEntryExit]
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (_graphicsCoreCommandManager != null)
                {
                    _graphicsCoreCommandManager.ExecutingCommandFinished -= GraphicsCoreCommandManager_ExecutingCommandFinished;
                    _graphicsCoreCommandManager.ExecutingCommandError -= GraphicsCoreCommandManager_ExecutingCommandError;
                }

                if (_jobManager != null)
                {
                    _jobManager.JobItemsDeleted -= JobManager_JobItemsDeleted;
                    _jobManager.PendingQueueInitialized -= JobManager_PendingQueueInitialized;
                    _jobManager.HistoryQueueInitialized -= JobManager_HistoryQueueInitialized;
                    _jobManager.StoredQueueInitialized -= JobManager_StoredQueueInitialized;
                }

                if (disposing)
                {
                    if (_previewLockCatalog != null) _previewLockCatalog.Dispose();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        /// <seealso cref="IDisposable.Dispose"/>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion Dispose

        /// <summary>
        /// Per-request record carried as the Tag of a graphics core command. It overrides no
        /// equality members, so Contains and Remove on _previewRequests and on the cancel list
        /// compare by reference: only the exact card created for a request matches, even if another
        /// card holds identical values.
        /// </summary>
        private sealed class LantavoPreviewManagerPreviewRequestCard
        {
            #region Properties

            public string FileFingerprint { get; private set; }

            public int PageIndex { get; private set; }

            public LantavoPixelSize PreviewSize { get; private set; }

            public Guid? CustomId { get; private set; }

            public Guid ClientId { get; private set; }

            #endregion Properties

            #region Initialization

            /// <summary>
            /// Creates a new instance of the class
            /// </summary>
            public LantavoPreviewManagerPreviewRequestCard(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize, Guid? customId, Guid clientId)
            {
                FileFingerprint = fileFingerprint;
                PageIndex = pageIndex;
                PreviewSize = previewSize;
                CustomId = customId;
                ClientId = clientId;
            }

            #endregion Initialization
        }
    }
}
