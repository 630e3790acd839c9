/*
 * Batches tile preview requests for each caller-supplied Guid and holds them until the job file's
 * source is available locally. It then forwards them to the preview provider grouped by preview
 * size, and caches the preview paths that come back. InitializeManagerFor must run first for an
 * id: it checks where the source file is, requests a download if needed, and creates the id's
 * queue and one-shot send timer. RequestTilePreview fills the queue and starts the timer, whose
 * elapsed handler drains the queue into SendRequests on a task. Each sent tile goes into a pending
 * list with a callback routed through TilePreviewCallback, which caches the path, clears the
 * pending entry and calls the caller's callback. Busy state is recomputed after each step and
 * raised through IsBusyChanged; InvalidatePreviewsFor tears an id down and marks it obsolete so a
 * periodic timer can delete its preview subdirectory later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.FileSystem;
using De.Lantavo.Exceptions;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Client.Common
{
  /// <summary>
  /// This class collects de tile preview requests. After a specified timeout after the last <see cref="RequestTilePreview"/> call, the requests are send to the <see cref="ILantavoPreviewProvider"/>.
  /// Reported results for <see cref="RequestTilePreview"/> requests are cached to prevent duplicate <see cref="ILantavoPreviewProvider"/> calls.
  /// </summary>
  public sealed class LantavoTilePreviewRequestManager : ILantavoTilePreviewRequestManager, INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// Immutable record of one RequestTilePreview call, kept in the id's queue until SendRequests
    /// processes it.
    /// </summary>
    private class LantavoTilePreviewRequestHelper
    {
      public LantavoFileDetail FileDetail { get; }
      public int PageIndex { get; }
      public Guid CustomId { get; }
      public LantavoGffPreviewTileWithCallback TileWithCallback { get; }
      public LantavoPixelSizeWithScaling PreviewSizeWithScaling { get; }

      public LantavoTilePreviewRequestHelper(LantavoFileDetail fileDetail, int pageIndex, Guid customId, LantavoGffPreviewTileWithCallback tile, LantavoPixelSizeWithScaling previewSizeWithScaling)
      {
        FileDetail = fileDetail;
        PageIndex = pageIndex;
        CustomId = customId;
        TileWithCallback = tile;
        PreviewSizeWithScaling = previewSizeWithScaling;
      }
    }

    #region Constant

    /// <summary>
    /// One minute in milliseconds. An id is removed at the first tick after OBSOLETE_TIME_OUT has
    /// passed, so an obsolete id can stay listed for up to about six minutes.
    /// </summary>
    private const int CLEANUP_OBSOLETE_CUSTOMIDS_TIMERINTERVAL = 60 * 1000;
    /// <summary>
    /// Batch window in milliseconds. The send timer is one-shot, so requests arriving within 100 ms
    /// of the one that started it are sent together.
    /// </summary>
    private const int TIMER_INTERVAL = 100;
    /// <summary>
    /// Joins customId and output file name in preview identifiers: a tile named "p1_t3" gives
    /// "&lt;id&gt;|p1_t3". TilePreviewCallback splits on it and takes the first part as the id and
    /// the last part as the file name.
    /// </summary>
    private const char FILE_IDENTIFIER_SPLIT_CHARACTER = '|';
    /// <summary>
    /// Extension given to every scaled tile created in AddTilePreviewRequest.
    /// </summary>
    private const string IMAGE_EXTENSION = "tiff";
    /// <summary>
    /// Minutes an invalidated id stays in _obsoleteCustomIds before the cleanup timer deletes its
    /// preview subdirectory.
    /// </summary>
    private const int OBSOLETE_TIME_OUT = 5;

    #endregion

    #region Fields

    private readonly ILantavoProviders _providers;
    private bool _disposed;
    /// <summary>
    /// Guards _requestQueues, _queueTimers and the contents of each queue. Where
    /// _idToFilterContainer is also held, this lock is taken after it.
    /// </summary>
    private readonly object _queueLock = new object();
    /// <summary>
    /// One queue per initialized customId. SendTimer_Elapsed empties it in one step once the source
    /// is local.
    /// </summary>
    private readonly Dictionary<Guid, Queue<LantavoTilePreviewRequestHelper>> _requestQueues = new Dictionary<Guid, Queue<LantavoTilePreviewRequestHelper>>();
    /// <summary>
    /// One one-shot send timer per customId. SendTimer_Elapsed maps a timer instance back to its id
    /// by a reverse lookup in this dictionary.
    /// </summary>
    private readonly Dictionary<Guid, Timer> _queueTimers = new Dictionary<Guid, Timer>();
    /// <summary>
    /// Groups requests in SendRequests by original pixel size and ratio, so tiles sharing a preview
    /// size reach the provider in one call.
    /// </summary>
    private static readonly IEqualityComparer<LantavoPixelSizeWithScaling> _pixelSizeComparer = new LantavoPixelSizeWithScalingComparer();

    /// <summary>
    /// Keyed by file detail HashCode, so all ids whose job files share a hash share one entry. The
    /// value becomes true once the source exists locally or its download has finished.
    /// </summary>
    private readonly Dictionary<string, bool> _isSourceLocallyAccessible = new Dictionary<string, bool>();

    /// <summary>
    /// Invalidated ids with their invalidation time, in invalidation order. The cleanup loop relies
    /// on this order to stop at the first entry that is still too new.
    /// </summary>
    private readonly Queue<Tuple<Guid, DateTime>> _obsoleteCustomIds = new Queue<Tuple<Guid, DateTime>>();
    /// <summary>
    /// AutoReset keeps this timer firing every minute until Dispose.
    /// </summary>
    private readonly Timer _cleanupObsoleteCustomIdsTimer = new Timer(CLEANUP_OBSOLETE_CUSTOMIDS_TIMERINTERVAL) { AutoReset = true };

    /// <summary>
    /// Per id, the caller's original tiles that were sent but not yet reported. The list is created
    /// on the first sent tile and removed in InvalidatePreviewsFor.
    /// </summary>
    private readonly ObservableConcurrentDictionary<Guid, List<LantavoGffPreviewTileWithCallback>> _pendingRequests = new ObservableConcurrentDictionary<Guid, List<LantavoGffPreviewTileWithCallback>>();
    /// <summary>
    /// Maps a preview identifier ("customId|output file name") to its returned preview path. Only
    /// successful results are stored, so a failed tile is sent again the next time it is requested.
    /// </summary>
    private readonly Dictionary<string, string> _requestResults = new Dictionary<string, string>();
    private readonly Dictionary<Guid, LantavoTilePreviewFilterContainer> _idToFilterContainer = new Dictionary<Guid, LantavoTilePreviewFilterContainer>();
    /// <summary>
    /// Last busy state reported per id. AddOrUpdateIsBusy raises IsBusyChanged only when this value
    /// is first set or changes.
    /// </summary>
    private readonly Dictionary<Guid, bool> _isBusyStatuses = new Dictionary<Guid, bool>();
    /// <summary>
    /// File details whose download this manager waits for, each with the ids depending on it.
    /// Lookups match by HashCode because equal-hash details can be distinct objects.
    /// </summary>
    private readonly Dictionary<LantavoFileDetail, List<Guid>> _registeredFileDetails = new Dictionary<LantavoFileDetail, List<Guid>>();

    #endregion

    public LantavoTilePreviewRequestManager(ILantavoProviders providers)
    {
      #region Argument checks

      if (providers == null)
      {
        throw new ArgumentNullException(nameof(providers));
      }
      if (providers.PreviewProvider == null)
      {
        throw new ArgumentException(nameof(providers.PreviewProvider));
      }
      if (providers.PreviewSourceProvider == null)
      {
        throw new ArgumentException(nameof(providers.PreviewSourceProvider));
      }

      #endregion

      _providers = providers;

      // The cleanup timer runs from construction until Dispose, independent of any id.
      _cleanupObsoleteCustomIdsTimer.Elapsed += CleanupObsoleteCustomIdsTimer_Elapsed;
      _cleanupObsoleteCustomIdsTimer.Start();

      GC.KeepAlive(_cleanupObsoleteCustomIdsTimer);
    }

    /// <summary>
    /// Gets a value indicating whether this request manager is busy.
    /// Returns ture if there are outstanding preview requests.
    /// </summary>
    /// <param name="customId">The custom id to identify the request manager instance.</param>
    public bool? IsBusy(Guid customId)
    {
      // Returns the last stored state, not a fresh CheckIsBusy result. Null means the id was never
      // initialized or was removed by InvalidatePreviewsFor.
      lock (_isBusyStatuses)
      {
        bool isBusy;
        if (_isBusyStatuses.TryGetValue(customId, out isBusy))
        {
          return isBusy;
        }
        return null;
      }
    }
    #region Methods

    #region Public Methods and Operators

    /// <summary>
    /// The ready for registering tile preview.
    /// </summary>
    /// <param name="customId">
    /// The custom identifier.
    /// </param>
    /// <param name="filterContainer">
    /// The filter container.
    /// </param>
    /// <returns>
    /// If the manager was initialized sucessfully for the tile preview.
    /// </returns>
    public bool InitializeManagerFor(Guid customId, LantavoTilePreviewFilterContainer filterContainer)
    {
      #region Argument checks

      if (filterContainer == null)
      {
        throw new ArgumentNullException(nameof(filterContainer));
      }

      #endregion

      // The result is false only for a missing file detail or a fax file, both returned before any
      // registration. Every other path returns true or throws.
      var result = true;
      lock (_idToFilterContainer)
      {
        var fileDetail = filterContainer.JobFile.FileDetail;
        if (fileDetail == null)
        {
          LantavoTracer.TraceWarning("Not file detail in filter container");
          result =  false;
          return result;
        }
        // Fax files get no queue or timer, so later RequestTilePreview calls for this id return
        // false at the filter container check.
        if (fileDetail.FileType == LantavoFileType.FaxFile)
        {
          result = false;
          return result;
        }

        // The download path is checked first, then the original file name. Missing-argument,
        // access and path errors count as not accessible instead of failing the call.
        var isFileAccessible = false;
        if (!string.IsNullOrWhiteSpace(fileDetail.DownloadFilePath))
        {
          try
          {
            isFileAccessible = new LantavoFileInfo(fileDetail.DownloadFilePath).Exists;
          }
          catch (ArgumentNullException)
          {
          }
          catch (LantavoAccessException)
          {
          }
          catch (LantavoPathException)
          {
          }
        }

        if (!isFileAccessible)
        {
          try
          {
            // Reached whenever the download path is blank or does not point to an existing file.
            isFileAccessible = new LantavoFileInfo(filterContainer.JobFile.OriginalFileName).Exists;
          }
          catch (ArgumentNullException)
          {
            isFileAccessible = false;
          }
          catch (LantavoAccessException)
          {
            isFileAccessible = false;
          }
          catch (LantavoPathException)
          {
            isFileAccessible = false;
          }

          if (!isFileAccessible)
          {
            // Handlers are attached and a download requested only when none is already running;
            // otherwise this call just traces that fact.
            if (!fileDetail.DownloadingSourceFile)
            {
              lock (_registeredFileDetails)
              {
                // sometimes the two filedetails the same but are in fact two different object (when setting source to FileDownloadUri)
                // HashCode are equal nevertheless, so we need to prevent repeated adding of the same event handler
                var existingFileDetail =
                  _registeredFileDetails.Keys.FirstOrDefault(x => x.HashCode == fileDetail.HashCode);

                // A further id for an already registered file detail only joins its id list, so
                // handlers and the download request happen once per HashCode.
                if (existingFileDetail != null)
                {
                  List<Guid> listOfCustomIds;
                  _registeredFileDetails.TryGetValue(existingFileDetail, out listOfCustomIds);
                  listOfCustomIds.Add(customId);
                }
                else
                {
                  _registeredFileDetails.Add(fileDetail, new List<Guid> {customId});
                  // The file detail handler reacts to DownloadingSourceFile turning false. The job
                  // file handler moves that subscription when the job file gets a new FileDetail
                  // object.
                  fileDetail.PropertyChanged += FileDetail_PropertyChanged;
                  filterContainer.JobFile.PropertyChanged += JobFile_PropertyChanged;
                  if (_providers?.PreviewSourceProvider != null)
                  {
                    _providers.PreviewSourceProvider.DownloadSourceForJobFile(filterContainer.JobFile);
                    LantavoTracer.TraceInfo("Source file of the JobFile {0} has to be downloaded.",
                      filterContainer.JobFile.OriginalFileName);
                  }
                  else
                  {
                    LantavoTracer.TraceWarning(
                      "Can't request download of the source file for a job file, because the PreviewSourceProvider is not set.");
                  }
                }
              }

              // HandleDownloadingSourceFileChanged only acts on hashes already in
              // _isSourceLocallyAccessible. On a first registration it therefore has an effect
              // only if an earlier id left an entry for this hash.
              HandleDownloadingSourceFileChanged(fileDetail);
            }
            else
            {
              LantavoTracer.TraceInfo("Source file of the JobFile {0} already downloading.",
                filterContainer.JobFile.OriginalFileName);
            }
          }
        }

        lock (_isSourceLocallyAccessible)
        {
          // Overwrites any earlier value, so a re-check made by a new id also changes the state
          // seen by other ids sharing the file.
          if (!_isSourceLocallyAccessible.ContainsKey(fileDetail.HashCode))
          {
            _isSourceLocallyAccessible.Add(fileDetail.HashCode, isFileAccessible);
          }
          else
          {
            _isSourceLocallyAccessible[fileDetail.HashCode] = isFileAccessible;
          }
        }

        try
        {
          // A duplicate id throws here, after the accessibility entry and any download
          // registration above have already been made.
          _idToFilterContainer.Add(customId, filterContainer);
        }
        catch (ArgumentException)
        {
          throw new InvalidOperationException("The custom id is already in use.");
        }

        lock (_queueLock)
        {
          try
          {
            var queue = new Queue<LantavoTilePreviewRequestHelper>();
            _requestQueues.Add(customId, queue);
          }
          catch (ArgumentException)
          {
            throw new InvalidOperationException("The custom id is already in use.");
          }
          // The send timer is created stopped and one-shot; RequestTilePreview starts it for the
          // first queued request.
          var timer = new Timer();
          timer.AutoReset = false;
          timer.Interval = TIMER_INTERVAL;
          timer.Elapsed += SendTimer_Elapsed;
          try
          {
            _queueTimers.Add(customId, timer);
          }
          catch (ArgumentException)
          {
            // Detach before throwing so the discarded timer keeps no reference to this manager's
            // handler.
            timer.Elapsed -= SendTimer_Elapsed;
            throw new InvalidOperationException("The custom id is already in use.");
          }
        }

        // A new id starts as not busy, which raises IsBusyChanged with false the first time.
        AddOrUpdateIsBusy(customId, false);
      }
      return result;
    }

    /// <summary>
    /// Enqueues a tile preview request.
    /// If there are already preview requests for the targeted tile, the new request is added to the list of callback functions.
    /// </summary>
    /// <param name="fileDetail">The file detail or the file to be loaded.</param>
    /// <param name="pageIndex">Page index of the tile.</param>
    /// <param name="customId">A custom id to identify the request.</param>
    /// <param name="tileWithCallback">The tile to be requested</param>
    /// <param name="previewSizeWithScaling">
    /// The default tile size to be used to calculate tile scaling and should contain the tile with maximum resolution
    /// </param>
    /// <returns><c>true</c> if the request was accepted and enqueued; otherwise, <c>FALSE</c></returns>
    public bool RequestTilePreview(LantavoFileDetail fileDetail, int pageIndex, Guid customId,
      LantavoGffPreviewTileWithCallback tileWithCallback, LantavoPixelSizeWithScaling previewSizeWithScaling)
    {
      #region Argument checks

      if (fileDetail == null)
      {
        throw new ArgumentNullException(nameof(fileDetail));
      }
      if (tileWithCallback == null)
      {
        throw new ArgumentNullException(nameof(tileWithCallback));
      }

      #endregion

      lock (_idToFilterContainer)
      {
        // Requests for ids that were never initialized, or were refused as fax files, are
        // rejected.
        if (!_idToFilterContainer.ContainsKey(customId))
        {
          return false;
        }
      }
      lock (_queueLock)
      {
        // Catches an InvalidatePreviewsFor that ran between the two locks, since it marks the id
        // obsolete under this lock before removing the timer and queue. An id re-initialized while
        // still listed as obsolete is also refused until cleanup dequeues it.
        if (IsCustomIdObsolete(customId))
        {
          return false;
        }

        Timer timer;
        _queueTimers.TryGetValue(customId, out timer);
        if (timer == null)
        {
          LantavoTracer.TraceWarning("Request timer is missing.");
          return false;
        }
        Queue<LantavoTilePreviewRequestHelper> queue;
        _requestQueues.TryGetValue(customId, out queue);
        if (queue == null)
        {
          LantavoTracer.TraceWarning("Request queue is missing.");
          return false;
        }
        // The caller's fileDetail and pageIndex are stored with the tile. SendRequests later uses
        // those of the first request for the whole batch.
        queue.Enqueue(new LantavoTilePreviewRequestHelper(fileDetail, pageIndex, customId, tileWithCallback, previewSizeWithScaling));

        // A running timer is left alone, so later requests join the batch opened by the first one
        // instead of delaying the send.
        if (!timer.Enabled)
        {
          timer.Stop();
          timer.Start();
        }
      }
      // With a non-empty queue CheckIsBusy yields true, so this normally reports the id as busy.
      AddOrUpdateIsBusy(customId);
      return true;
    }

    /// <summary>
    /// Removes the tile preview for the <paramref name="customId"/> and invalidates the request.
    /// </summary>
    public void InvalidatePreviewsFor(Guid customId)
    {
      // The id's string form is the prefix of every cache key it owns; it is used below to drop
      // its cached results.
      var fileName = customId.ToString();
      lock (_idToFilterContainer)
      {
        LantavoTilePreviewFilterContainer filterContainer;
        _idToFilterContainer.TryGetValue(customId, out filterContainer);

        if (filterContainer != null)
        {
          var fileDetail = filterContainer.JobFile.FileDetail;
          lock (_registeredFileDetails)
          {
            // Matched by HashCode as in InitializeManagerFor. Handlers are removed only when the
            // last waiting id leaves the list.
            var storedFileDetail = _registeredFileDetails.Keys.FirstOrDefault(x => x.HashCode == fileDetail.HashCode);
            if (storedFileDetail != null)
            {
              List<Guid> listOfCustomIds;
              _registeredFileDetails.TryGetValue(storedFileDetail, out listOfCustomIds);
              listOfCustomIds.Remove(customId);
              if (!listOfCustomIds.Any())
              {
                filterContainer.JobFile.PropertyChanged -= JobFile_PropertyChanged;
                storedFileDetail.PropertyChanged -= FileDetail_PropertyChanged;
                _registeredFileDetails.Remove(storedFileDetail);
              }
            }
          }

          if (_providers?.PreviewProvider != null)
          {
            // Outstanding provider work for this job file is cancelled by its HashCode.
            _providers.PreviewProvider.CancelTilePreviewRequest(new List<string> { filterContainer.JobFile.HashCode });
          }

          // This id is still in _idToFilterContainer here, so a count of 1 means it is the last id
          // for this hash and the shared accessibility entry can go.
          var numberOfRequestsForFileDetail =
            _idToFilterContainer.Count(x => x.Value.JobFile.FileDetail.HashCode == fileDetail.HashCode);
          if (numberOfRequestsForFileDetail == 1)
          {
            lock (_isSourceLocallyAccessible)
            {
              _isSourceLocallyAccessible.Remove(fileDetail.HashCode);
            }            
          }
        }
        _idToFilterContainer.Remove(customId);
      }

        // The obsolete mark is set before the timer and queue are removed, all under _queueLock.
        // RequestTilePreview therefore sees either the mark or the missing timer, and
        // TilePreviewCallback drops late results for this id.
        lock (_queueLock)
        {
          lock (_obsoleteCustomIds)
          {
            _obsoleteCustomIds.Enqueue(new Tuple<Guid, DateTime>(customId, DateTime.Now));
          }

          Timer timer;
          _queueTimers.TryGetValue(customId, out timer);
          // Stopping keeps a waiting batch from firing; if it fires anyway, SendTimer_Elapsed no
          // longer finds the timer's id.
          timer?.Stop();

          _queueTimers.Remove(customId);
          _requestQueues.Remove(customId);
        }

        lock (_pendingRequests)
        {
          // Removal fails for ids that never sent a tile, since the pending list is created on the
          // first send; that case is only traced.
          if (!_pendingRequests.Remove(customId))
          {
            LantavoTracer.TraceWarning("Couldn't remove pending request list for {0}", customId);
          }
          LantavoTracer.TraceDebug("tilePreviewIdentifier REMOVE for {0}", customId);
        }

        lock (_requestResults)
        {
          foreach (var key in _requestResults.GetKeys())
          {
            // Drops every cached path whose key starts with this id, that is every "<id>|..."
            // entry.
            if (key.StartsWith(fileName))
            {
              _requestResults.Remove(key);
            }
          }
        }

        lock (_isBusyStatuses)
        {
          // After this, IsBusy returns null for the id.
          _isBusyStatuses.Remove(customId);
        }
    }

    #endregion

    #region Methods

    private void OnIsBusyChanged(LantavoIsBusyChangedEventArgs e)
    {
      IsBusyChanged.Raise(this, e);
    }

    private void OnIsBusyChanged(Guid customId, bool isBusy)
    {
      var eventArgs = new LantavoIsBusyChangedEventArgs(customId, isBusy);
      OnIsBusyChanged(eventArgs);
    }

    private void CleanupObsoleteCustomIdsTimer_Elapsed(object sender, ElapsedEventArgs e)
    {

      try
      {
        lock (_obsoleteCustomIds)
        {
          // Entries are in invalidation order, so the loop stops at the first entry newer than
          // five minutes. An id invalidated six minutes ago is removed, and one invalidated four
          // minutes ago ends the loop.
          var current = _obsoleteCustomIds.FirstOrDefault();
          var timeOut = DateTime.Now - TimeSpan.FromMinutes(OBSOLETE_TIME_OUT);

          while (current != null && current.Item2 < timeOut)
          {
            // Deletion comes before Dequeue, so if it throws the entry stays queued, the exception
            // is traced, and the next tick tries again.
            _providers.PreviewProvider.DeletePreviewSubdirectory(current.Item1.ToString());
            _obsoleteCustomIds.Dequeue();
            current = _obsoleteCustomIds.FirstOrDefault();
          }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void SendTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        // Runs on a timer thread after the one-shot interval. The sender is mapped back to its id,
        // and Guid.Empty is treated as "timer no longer registered".
        var timer = sender as Timer;
        if (timer != null)
        {
          var foundCustomId = Guid.Empty;
          lock (_queueLock)
          {
            _queueTimers.TryGetKey(timer, out foundCustomId);
          }
          if (foundCustomId != Guid.Empty)
          {
            // sending of requests separated from request order, because downloads should be priorized
            LantavoTilePreviewFilterContainer filterContainer;
            lock (_idToFilterContainer)
            {
              _idToFilterContainer.TryGetValue(foundCustomId, out filterContainer);
            }
            if (filterContainer != null)
            {
              bool isLocal;
              lock (_isSourceLocallyAccessible)
              {
                _isSourceLocallyAccessible.TryGetValue(filterContainer.JobFile.FileDetail.HashCode, out isLocal);
              }
              // While the source is not local, the queue is kept as is.
              // HandleDownloadingSourceFileChanged restarts this timer once the download finishes;
              // a missing accessibility entry also reads as not local.
              if (isLocal)
              {
                Queue<LantavoTilePreviewRequestHelper> requestQueue;
                lock (_queueLock)
                {
                  _requestQueues.TryGetValue(foundCustomId, out requestQueue);
                }
                if (requestQueue != null)
                {
                  if (requestQueue.Count != 0)
                  {
                    List<LantavoTilePreviewRequestHelper> requests;
                    lock (_queueLock)
                    {
                      // Copy and clear under the lock so requests enqueued afterwards go into the
                      // next batch.
                      requests = requestQueue.ToList();
                      requestQueue.Clear();
                    }
                    // Sending runs on its own task so the timer thread does not wait on the
                    // provider or on cached callbacks.
                    Task.Factory.StartNew(() => { SendRequests(requests, filterContainer); });
                  }
                }
                else
                {
                  LantavoTracer.TraceWarning("Queue is missing. Can't start preview request.");
                }
              }
            }
            else
            {
              LantavoTracer.TraceWarning("Filter container is missing. Can't start preview request.");
            }
          }
          else
          {
            LantavoTracer.TraceWarning("Can't find timer in the dictionary.");
          }
          if (foundCustomId != Guid.Empty)
          {
            // Recomputed after every tick. Right after a drain, before SendRequests adds pending
            // tiles, CheckIsBusy can return null (no pending list yet) and leave the stored state
            // unchanged.
            AddOrUpdateIsBusy(foundCustomId);
          }
        }
        else
        {
          LantavoTracer.TraceWarning("Timer is missing. Can't start preview request.");
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    /// <summary>
    /// set the preview path.
    /// </summary>
    /// <param name="tilePreviewIdentifier">
    /// The tile preview identifier.
    /// </param>
    /// <param name="previewPath">
    /// The preview path.
    /// </param>
    private void TilePreviewCallback(string tilePreviewIdentifier, string previewPath, bool success)
    {
      // A blank path is only traced; the result is still processed according to the success flag.
      if (string.IsNullOrWhiteSpace(previewPath))
      {
        LantavoTracer.TraceWarning("The tile preview path is null, empty or consist only of whitespaces.");
      }
      if (!string.IsNullOrWhiteSpace(tilePreviewIdentifier))
      {
        // unscramble tilePreviewIdentifier
        var splitted = tilePreviewIdentifier.Split(FILE_IDENTIFIER_SPLIT_CHARACTER);
        var customIdStr = splitted.FirstOrDefault();
        var outputFilePath = splitted.LastOrDefault();

        Guid customId = Guid.Empty;
        if (Guid.TryParse(customIdStr, out customId))
        {
          // Results for invalidated ids are dropped without caching or invoking callbacks.
          if (IsCustomIdObsolete(customId))
          {
            return;
          }

          lock (_requestResults)
          {
            // An identifier already cached keeps its first path, and a failed result is never
            // cached.
            if (_requestResults.ContainsKey(tilePreviewIdentifier))
            {
              LantavoTracer.TraceWarning("Got another tile preview for a preview identifier that is already known. This shouldn't happen.");
            }
            else
            {
              if (success)
              {
                _requestResults.Add(tilePreviewIdentifier, previewPath);
              }
            }
          }

          List<LantavoGffPreviewTileWithCallback> requestsForCustomId;
          lock (_pendingRequests)
          {
            _pendingRequests.TryGetValue(customId, out requestsForCustomId);
            // The list is expected to exist here: AddTilePreviewRequest created it before sending,
            // and InvalidatePreviewsFor marks an id obsolete before removing it.
            var requestForTileIdentifier =
              requestsForCustomId.FirstOrDefault(x => string.Equals(x.GffPreviewTile.OutputFileName, outputFilePath));

            // When no tile matched, Remove gets null and fails, which is traced; the success
            // branch below then has no callback to call.
            if (!requestsForCustomId.Remove(requestForTileIdentifier))
            {
              LantavoTracer.TraceWarning("Couldn't remove pending request list for {0}", tilePreviewIdentifier);
            }
            LantavoTracer.TraceDebug("tilePreviewIdentifier REMOVE for {0}", tilePreviewIdentifier);
            if (success)
            {
              if (requestForTileIdentifier != null)
              {
                try
                {
                  // The caller's callback runs while _pendingRequests is locked; its exceptions
                  // are traced instead of reaching the provider.
                  requestForTileIdentifier.Callback(previewPath, true);
                }
                catch (Exception ex)
                {
                  LantavoTracer.TraceException(ex);
                }
              }
              else
              {
                LantavoTracer.TraceInfo("There are no previews with callbacks that can be used to set the preview path.");
              }
            }
            else
            {
              LantavoTracer.TraceInfo("Preview creation failed.");
            }
          }
          // After the last pending tile of the id is reported, busy state is recomputed, giving
          // false unless new requests are queued.
          if (requestsForCustomId.Count == 0)
          {
            AddOrUpdateIsBusy(customId);
            LantavoTracer.TraceDebug("All requests for customId {0} are finished.", customId);
          }
        }
        else
        {
          LantavoTracer.TraceWarning("Can't extract customId from tilePreviewIdentifier. {0}", tilePreviewIdentifier);
        }
      }
      else
      {
        LantavoTracer.TraceWarning("The tile preview identifier is null or whitespace. Can't set tile preview path.");
      }
    }


    #region EventHandling

    /// <summary>
    /// PropertyChanged event handler.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Occurs when the busy state of a custom id changes.
    /// </summary>
    public event EventHandler<LantavoIsBusyChangedEventArgs> IsBusyChanged;

    /// <summary>
    /// Raises the <see cref="E:PropertyChanged" /> event.
    /// </summary>
    /// <param name="propertyName">Name of the changed property.</param>
    private void OnPropertyChanged(string propertyName)
    {
      PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    private LantavoGffPreviewTileWithCallback AddTilePreviewRequest(Guid customId, LantavoGffPreviewTileWithCallback tileWithCallback)
    {
      // Uses the tile's own scaling factor.
      return AddTilePreviewRequest(customId, tileWithCallback, tileWithCallback.GffPreviewTile.Scaling);
    }

    private LantavoGffPreviewTileWithCallback AddTilePreviewRequest(Guid customId, LantavoGffPreviewTileWithCallback tileWithCallback, double scalingFactor)
    {
      // Built from the caller tile's OutputFileName, not the new name created below, so it matches
      // the key from CreateTilePreviewIdentifier.
      var tilePreviewIdentifier = customId.ToString() + FILE_IDENTIFIER_SPLIT_CHARACTER + tileWithCallback.GffPreviewTile.OutputFileName;
      LantavoGffPreviewTileWithCallback tileWithCallbackResult = null;
      lock (_pendingRequests)
      {
        List<LantavoGffPreviewTileWithCallback> requestsForCustomId;
        _pendingRequests.TryGetValue(customId, out requestsForCustomId);
        if (requestsForCustomId == null)
        {
          // The first sent tile for an id creates its pending list.
          requestsForCustomId = new List<LantavoGffPreviewTileWithCallback>();
          requestsForCustomId.Add(tileWithCallback);
          _pendingRequests.Add(customId, requestsForCustomId);
          LantavoTracer.TraceInfo("Added preview request for {0}", tilePreviewIdentifier);
          // The provider gets a copy with the same rectangle and the given scaling, but a fresh
          // output name under a subdirectory named after the id, the one cleanup later deletes.
          // Its callback routes the result to TilePreviewCallback with the caller tile's
          // identifier.
          tileWithCallbackResult = new LantavoGffPreviewTileWithCallback(new LantavoGffPreviewTile(tileWithCallback.GffPreviewTile.Rectangle, scalingFactor, Path.Combine(customId.ToString(), Guid.NewGuid().ToString()), IMAGE_EXTENSION), (x, y) => TilePreviewCallback(tilePreviewIdentifier, x, y));
        }
        else
        {
          // A tile whose OutputFileName is already pending is not sent again and null is returned.
          // The later caller's tile is not stored, so only the callback already pending is invoked
          // when the preview arrives.
          if (requestsForCustomId.Count(x => string.Equals(x.GffPreviewTile.OutputFileName, tileWithCallback.GffPreviewTile.OutputFileName)) > 0)
          {
            LantavoTracer.TraceInfo("Skipped preview request for {0}, because there is already one in progress.", tilePreviewIdentifier);
            tileWithCallbackResult = null;
          }
          else
          {
            requestsForCustomId.Add(tileWithCallback);
            LantavoTracer.TraceInfo("Added preview request for {0}", tilePreviewIdentifier);
            // Same as the first-request branch.
            tileWithCallbackResult = new LantavoGffPreviewTileWithCallback(new LantavoGffPreviewTile(tileWithCallback.GffPreviewTile.Rectangle, scalingFactor, Path.Combine(customId.ToString(), Guid.NewGuid().ToString()), IMAGE_EXTENSION), (x, y) => TilePreviewCallback(tilePreviewIdentifier, x, y));
          }
        }
      }
      // With a non-empty pending list this reports the id as busy.
      AddOrUpdateIsBusy(customId);
      return tileWithCallbackResult;
    }

    private void SendRequests(IEnumerable<LantavoTilePreviewRequestHelper> previewRequests, LantavoTilePreviewFilterContainer filterContainer)
    {
      if (_providers?.PreviewProvider != null)
      {
        // All requests come from one id's queue. Cache hits are answered at once; the rest are
        // grouped by preview size and sent.
        if (previewRequests.Any())
        {
          // Its FileDetail and PageIndex are used for every provider call of this batch.
          var firstRequest = previewRequests.FirstOrDefault();

          var sizeDict = new Dictionary<LantavoPixelSizeWithScaling, List<LantavoGffPreviewTileWithCallback>>(_pixelSizeComparer);
          foreach (var request in previewRequests)
          {
            var tilePreviewIdentifier = CreateTilePreviewIdentifier(request.CustomId,
              request.TileWithCallback);

          string previewPath = null;
          lock (_requestResults)
          {
            _requestResults.TryGetValue(tilePreviewIdentifier, out previewPath);
          }
          // A cached path is delivered on its own task and the tile is not sent again.
          if (previewPath != null)
          {
            Task.Factory.StartNew(() =>
            {
              request.TileWithCallback.Callback(previewPath, true);
            });
          }
          else
          {
            List<LantavoGffPreviewTileWithCallback> subList;
            // Lookup uses _pixelSizeComparer, so requests with equal original size and ratio share
            // one list even when they are different objects.
            sizeDict.TryGetValue(request.PreviewSizeWithScaling, out subList);
            if (subList == null)
            {
              subList = new List<LantavoGffPreviewTileWithCallback>();
              sizeDict.Add(request.PreviewSizeWithScaling, subList);
            }
            // Returns the copy to send, or null when the same tile is already pending. A group can
            // therefore stay empty and is skipped below.
            var scaledTileWithCallback = AddTilePreviewRequest(request.CustomId, request.TileWithCallback);
            if (scaledTileWithCallback != null)
            {
              subList.Add(scaledTileWithCallback);
            }
          }
        }
        // Largest target area first: a group with area 4,000,000 is requested before one with
        // 250,000.
        foreach (var key in sizeDict.Keys.OrderByDescending(x => x.TargetSize.Area))
        {
          if (sizeDict[key].Count > 0)
          {
            _providers.PreviewProvider.RequestTilePreview(
              firstRequest.FileDetail,
              firstRequest.PageIndex,
              sizeDict[key],
              key, 
              filterContainer);
          }
        }
        }
        else
        {
          LantavoTracer.TraceWarning("Request queue is empty.");
          return;
        }
      }
      else
      {
        LantavoTracer.TraceWarning("PreviewProvider is missing.");
      }
    }

    private void FileDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Only DownloadingSourceFile changes are handled. Exceptions are traced so they do not
        // reach the code raising the event.
        if (e.PropertyName == nameof(LantavoFileDetail.DownloadingSourceFile))
        {
          var fileDetail = sender as LantavoFileDetail;
          HandleDownloadingSourceFileChanged(fileDetail);
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void HandleDownloadingSourceFileChanged(LantavoFileDetail fileDetail)
    {
      // Acts only when no download is running and the hash is tracked; it then marks the source
      // local so SendTimer_Elapsed stops holding back this hash's queues.
      if (fileDetail != null && !fileDetail.DownloadingSourceFile)
      {
        bool hasChanged = false;
        lock (_isSourceLocallyAccessible)
        {
          if (_isSourceLocallyAccessible.ContainsKey(fileDetail.HashCode))
          {
            _isSourceLocallyAccessible[fileDetail.HashCode] = true;
            hasChanged = true;
          }
        }
        if (hasChanged)
        {
          LantavoTracer.TraceInfo("Source file for the file details {0} has been downloaded.", fileDetail.OriginalFileName);
          //////////
          // restart timer in filterContainers that has changed to accessible
          //////////
          IEnumerable<Guid> changedCustomIds = null;
          lock (_idToFilterContainer)
          {
            // Every id whose job file shares the hash gets its timer restarted, so requests queued
            // during the download are sent about 100 ms later.
            changedCustomIds =
              _idToFilterContainer.Where(x => x.Value.JobFile.FileDetail.HashCode == fileDetail.HashCode)
                .Select(x => x.Key)
                .ToList();
            lock (_queueLock)
            {
              Timer timer;
              foreach (var customId in changedCustomIds)
              {
                _queueTimers.TryGetValue(customId, out timer);
                if (timer != null)
                {
                  timer.Stop();
                  timer.Start();
                }
              }
            }
          }
          //////////
          // set is busy state
          //////////
          foreach (var customId in changedCustomIds)
          {
            // Recomputed outside the locks; with the download done, only queued or pending tiles
            // keep an id busy.
            AddOrUpdateIsBusy(customId);
          }
        }
      }
      else if (fileDetail == null)
      {
        LantavoTracer.TraceWarning("Sender isn't a LantavoFileDetail.");
      }
    }

    private void JobFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Reacts to the job file receiving a new FileDetail object. If a registered detail has the
        // same HashCode, the handler and the id list move from the old object to the new one, held
        // in filterContainer.
        if (e.PropertyName == nameof(LantavoJobFile.FileDetail))
        {
          var jobFile = sender as LantavoJobFile;
          var filterContainer = jobFile?.FileDetail;
          if (filterContainer != null)
          {
            lock (_registeredFileDetails)
            {
              var fileDetail = _registeredFileDetails.Keys.FirstOrDefault(x => x.HashCode == filterContainer.HashCode);
              if (fileDetail != null)
              {
                fileDetail.PropertyChanged -= FileDetail_PropertyChanged;
                List<Guid> ids;
                _registeredFileDetails.TryGetValue(fileDetail, out ids);
                _registeredFileDetails.Remove(fileDetail);

                filterContainer.PropertyChanged += FileDetail_PropertyChanged;
                _registeredFileDetails.Add(filterContainer, ids);
                LantavoTracer.TraceInfo("JobFile.FileDetail changed, adjusted event handlers");
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private bool? CheckIsBusy(Guid customId)
    {
      // Three-state result. Null for an id without filter container. True while its source
      // downloads and is not local, or while its queue is non-empty or tiles are pending. Null
      // when none of these hold and no pending list exists yet; otherwise false.
      LantavoTilePreviewFilterContainer filterContainer;
      lock (_idToFilterContainer)
      {
        _idToFilterContainer.TryGetValue(customId, out filterContainer);
      }

      bool? isBusyResult = false;
      bool isLocal = false;
      lock (_isSourceLocallyAccessible)
      {
        if (filterContainer?.JobFile?.FileDetail != null)
        {
          _isSourceLocallyAccessible.TryGetValue(filterContainer.JobFile.FileDetail.HashCode, out isLocal);
          // Source not local and download running gives true, which skips the queue and pending
          // checks below.
          isBusyResult = !isLocal && filterContainer.JobFile.FileDetail.DownloadingSourceFile;
        }
        else
        {
          isBusyResult = null;
        }
      }
      if (isBusyResult == false)
      {
        lock (_queueLock)
        {
          Queue<LantavoTilePreviewRequestHelper> requestQueue;
          _requestQueues.TryGetValue(customId, out requestQueue);
          if (requestQueue == null)
          {
            LantavoTracer.TraceWarning("Request queue is missing.");
          }
          else
          {
            isBusyResult = requestQueue.Count() > 0;
          }
        }
      }
      if (isBusyResult == false)
      {
        List<LantavoGffPreviewTileWithCallback> requestsForCustomId = null;
        lock (_pendingRequests)
        {
          // No pending list means no tile has been sent yet for this id, which is reported as
          // null.
          if (_pendingRequests.Keys.Contains(customId))
          {
            _pendingRequests.TryGetValue(customId, out requestsForCustomId);
            if ((requestsForCustomId != null) && (requestsForCustomId.Count > 0))
            {
              isBusyResult = true;
            }
            else
            {
              isBusyResult = false;
            }
          }
          else
          {
            isBusyResult = null;
          }
        }
      }
      return isBusyResult;
    }

    private void AddOrUpdateIsBusy(Guid customId)
    {
      // A null result leaves both the stored state and the event untouched.
      var isBusy = CheckIsBusy(customId);
      if (isBusy != null)
      {
        AddOrUpdateIsBusy(customId, isBusy.Value);
      }
      else
      {
        LantavoTracer.TraceDebug("Unknown CustomId: {0}", customId);
      }
    }

    private void AddOrUpdateIsBusy(Guid customId, bool isBusy)
    {
      lock (_isBusyStatuses)
      {
        bool oldIsBusy;
        // The same value stores nothing and raises nothing. A new id or a changed value is stored,
        // and IsBusyChanged is raised while this lock is still held.
        if (_isBusyStatuses.TryGetValue(customId, out oldIsBusy))
        {
          if (oldIsBusy == isBusy)
          {
            return;
          }
        }
        _isBusyStatuses[customId] = isBusy;
        OnIsBusyChanged(customId, isBusy);
      }
    }

    private bool IsCustomIdObsolete(Guid customId)
    {
      bool result;
      lock (_obsoleteCustomIds)
      {
        // Linear scan of the obsolete queue; an id counts as obsolete until cleanup dequeues it.
        result = (_obsoleteCustomIds.FirstOrDefault(x => x.Item1 == customId) != null);
      }
      return result;
    }

    private string CreateTilePreviewIdentifier(Guid customId, LantavoGffPreviewTileWithCallback tileWithCallback)
    {
      // Same format as in AddTilePreviewRequest, so SendRequests finds results cached by
      // TilePreviewCallback.
      return customId.ToString() + FILE_IDENTIFIER_SPLIT_CHARACTER +
             tileWithCallback.GffPreviewTile.OutputFileName;
    }
    #endregion
    #region IDisposable Support
    private void Dispose(bool disposing)
    {
      // Disposes the cleanup timer; per-id send timers are stopped in InvalidatePreviewsFor.
      if (!_disposed)
      {
        if (disposing)
        {
          _cleanupObsoleteCustomIdsTimer?.Dispose();
        }
        _disposed = true;
      }
    }

    [LantavoTraceEntryExit]
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    #endregion

    /// <summary>
    /// Treats sizes as equal when original height, width and size ratio match; two nulls are equal
    /// and a single null is not.
    /// </summary>
    private class LantavoPixelSizeWithScalingComparer : IEqualityComparer<LantavoPixelSizeWithScaling>
    {
      public bool Equals(LantavoPixelSizeWithScaling x, LantavoPixelSizeWithScaling y)
      {
        if ((x == null) || (y == null))
        {
          return (x == null) && (y == null);
        }
        return (x.OriginalPixelSize.Height == y.OriginalPixelSize.Height &&
                x.OriginalPixelSize.Width == y.OriginalPixelSize.Width &&
                x.OriginalSizeToTargetSizeRatio == y.OriginalSizeToTargetSizeRatio);
      }

      public int GetHashCode(LantavoPixelSizeWithScaling obj)
      {
        #region Argument checks

        if (obj == null)
        {
          throw new ArgumentNullException(nameof(obj));
        }

        #endregion

        // The hash is the target area truncated to int; null throws instead of hashing.
        return (int) obj.TargetSize.Area;
      }
    }
  }
}
