/*
 * Keeps a cache of ICC profile files that the server delivers on request, keyed by target id,
 * media and print mode. GetIccProfile starts the task from GetIccProfileAsync. That task first
 * looks for a cached entry that has a file. If there is none, RequestIccProfile stores a pending
 * entry under a new Guid and asks the server, and the task polls the cache until a file appears or
 * 30 seconds pass. The file transfer controller then calls GetDownloadPath and
 * InformDownloadFinished with that Guid as customId, which choose the target path and fill in the
 * entry's IccFile. One ReaderWriterLockSlim guards the dictionary shared by all these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.Lantavo.Exceptions;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient
{
	/// <summary>
	///   Manages the downloaded ICC profiles for all printers.
	/// </summary>
	public class LantavoClientMediaIccManager : ILantavoDownloadAcceptor, ILantavoClientMediaIccManager, IDisposable
    {
        #region private-attributes

        /// <summary>
        /// Used by RequestIccProfile to send the download request to the server.
        /// </summary>
        private ILantavoCommunicationContext _communicationContext;
        private readonly ILantavoFileSystemFactory _fileSystemFactory;
        /// <summary>
        /// Keys are the Guids sent as customId with each request. Values start with an empty
        /// IccFile and get a full path once the download finishes. Several values can share the
        /// same target, media and print-mode key.
        /// </summary>
        private Dictionary<Guid, LantavoMediaIccCacheEntry> _calibrationDownloads;
        /// <summary>
        /// Guards _calibrationDownloads between caller tasks and transfer callbacks. Dispose
        /// releases it, after which the other methods can no longer take it.
        /// </summary>
        private System.Threading.ReaderWriterLockSlim _calibrationDownloadsLock;
	    /// <summary>
	    /// Directory for all profile files, read once from the client settings. ClearCache creates
	    /// or empties it, and every download path is built inside it.
	    /// </summary>
	    private string _iccFilePath;
        private bool _disposed;

        #endregion
        #region c'tor, d'tor, Dispose

        public LantavoClientMediaIccManager(ILantavoCommunicationContext communicationContext, ILantavoFileSystemFactory fileSystemFactory, 
            ILantavoClientSettingController<LantavoImageProClientSetting> clientSettingController, ILantavoFileTransferController fileTransferController)
        {
            if (communicationContext == null) throw new ArgumentNullException("communicationContext");
            if (fileSystemFactory == null) throw new ArgumentNullException("fileSystemFactory");
            if (clientSettingController == null) throw new ArgumentNullException("clientSettingController");
            if (fileTransferController == null) throw new ArgumentNullException("fileTransferController");

		    this._communicationContext = communicationContext;
            this._fileSystemFactory = fileSystemFactory;

            _calibrationDownloads = new Dictionary<Guid, LantavoMediaIccCacheEntry>();
			_calibrationDownloadsLock = new System.Threading.ReaderWriterLockSlim();
            this._iccFilePath = clientSettingController.ClientSetting.IccFilePath;

            // Routes IccProfile transfers to GetDownloadPath and InformDownloadFinished on this
            // instance.
            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.IccProfile, this);

            // The dictionary is still empty at this point, so the visible effect is on the profile
            // directory: it is created or its content is deleted.
            ClearCache();
        }

        /// <summary>
        ///   Together with GC.SuppressFinalize (this) the Dispose-Method implements a standard Disposing-Behaviour.
        /// </summary>
        /// <param name = "disposing">param to prevent attempts to access managed resources from within a finalizer</param>
        private void Dispose(bool disposing)
        {
            if (!_disposed) //if instance isnt disposed
            {
                if (disposing)
                {
					// The lock is the only resource released here.
					if(_calibrationDownloadsLock != null) { _calibrationDownloadsLock.Dispose(); }
                    // Dispose managed resources.
                }
                _disposed = true; //update state of instance
            }
        }

        /// <summary>
        ///   Public implementation of Dispose pattern callable by consumers of this class
        /// </summary>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion

		#region public-methods

		/// <summary>
		/// Gives the iccProfile path for the specified calibration group [asynchronously]
		/// </summary>
		/// <param name="targetId"></param>
		/// <param name="mediaIdentifier"></param>
		/// <param name="printModeIdentifier"></param>
		/// <returns>iccProfile path or String.Empty</returns>
		public Task<string> GetIccProfileAsync(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier)
		{
			// The task is returned unstarted. Callers must call Start, as GetIccProfile does, or
			// the task never completes.
			return new Task<string>(() =>
				{
					string result = string.Empty;

					_calibrationDownloadsLock.EnterReadLock();
					LantavoMediaIccCacheEntry cacheEntry = null;
					try
					{
						// A pending entry with an empty IccFile does not match, so a caller
						// for the same key sends its own request and waits for a file.
						cacheEntry = _calibrationDownloads.Values.FirstOrDefault(x => x.IsFitting(targetId, mediaIdentifier, printModeIdentifier) && !string.IsNullOrEmpty(x.IccFile));
					}
					finally
					{
						_calibrationDownloadsLock.ExitReadLock();
					}

					//Media und Papierart ist schon im Cache
					if (cacheEntry != null)
						result = cacheEntry.IccFile;
					else
						if (RequestIccProfile(targetId, mediaIdentifier, printModeIdentifier))	//Warte auf Server- Response, bis Datei angekommen ist
						{
							// Reached only when RequestIccProfile returned true, so a pending
							// entry for this key was added and the server call succeeded.
							LantavoTracer.TraceInfo("waiting for ICC profile ...");

							// With a 100 ms pause per round the loop makes roughly 300 checks.
							// Elapsed time is read from the clock, so time spent waiting for the
							// lock also counts toward the 30000 ms.
							const double timeOutMilliseconds = 30000; //max 30 sec warten
							double milliseconds = 0;
							DateTime startTime = DateTime.Now;
							bool hasJobItem;

							do
							{
								// The read lock is held only for the search and released before
								// the pause, so writers in RequestIccProfile and
								// RemoveCalibrationDownload are not held up for 100 ms.
								_calibrationDownloadsLock.EnterReadLock();
								try
								{
									// RequestIccProfile may have added a different entry with the
									// same key, so the search matches by key and not by customId.
									// FirstOrDefault then returns the first match holding a file.
									cacheEntry = _calibrationDownloads.Values.FirstOrDefault(x => x.IsFitting(targetId, mediaIdentifier, printModeIdentifier) && !string.IsNullOrEmpty(x.IccFile));
								}
								finally
								{
									_calibrationDownloadsLock.ExitReadLock();
								}

								if (cacheEntry != null)
								{
									// The search already requires a non-empty IccFile, so any
									// entry found here sets hasJobItem to true.
									hasJobItem = !string.IsNullOrEmpty(cacheEntry.IccFile);
									result = cacheEntry.IccFile;
								}
								else
								{
									hasJobItem = false;
								}

								LantavoTracer.TraceDebug("waiting for ICC profile ... waitingMilliseconds={0}, hasJobItem={1}", milliseconds, hasJobItem);

								if (!hasJobItem) // Exit early if available
								{
									// Blocks the thread running this task for each pause.
									Task.Delay(100).Wait();
									milliseconds = (DateTime.Now - startTime).TotalMilliseconds;
								}
							}
							while ((milliseconds < timeOutMilliseconds) && (!hasJobItem));
                            
							// On timeout, result is still string.Empty, the same value returned
							// when the request itself fails.
							if (hasJobItem)
								LantavoTracer.TraceInfo("ICC profile available [ms]: {0}", milliseconds);
							else
								LantavoTracer.TraceError("TimeOut while waiting! (TimeOut [ms]: {0}, MediaIccManager)", timeOutMilliseconds);
						}
						else
						{
							LantavoTracer.TraceInfo("No ICC profile available for the ");
						}

					// This is either the full path that InformDownloadFinished stored or
					// string.Empty.
					return result;
				});
		}

	   /// <summary>
	   /// Gives the iccProfile path for the specified calibration group [generally accessible, blocking]
	   /// </summary>
	   /// <param name="targetId">printer-Id</param>
	   /// <param name="mediaIdentifier">mediaId </param>
	   /// <param name="printModeIdentifier">printModeId</param>
	   /// <returns>path or String.empty</returns>
	   public string GetIccProfile(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier)
	   {
		   var getIccFilePathTask = GetIccProfileAsync(targetId, mediaIdentifier, printModeIdentifier);

		   // Start is needed because GetIccProfileAsync hands back a task that has not been
		   // started.
		   getIccFilePathTask.Start();

		   // Blocks the caller for the server request plus up to about 30 seconds of polling.
		   getIccFilePathTask.Wait();

		   return getIccFilePathTask.Result;
	   }

	    #endregion

        #region private-methods

        /// <summary>
        /// fetches the calibration profile from the server
        /// </summary>
		/// <param name="targetId">printer-Id</param>
		/// <param name="mediaIdentifier">mediaId </param>
		/// <param name="printModeIdentifier">printModeId</param>
		/// <returns>true/false</returns>
        private bool RequestIccProfile(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier)
        {
            // This Guid is the customId the transfer callbacks receive with the file, which links
            // the download to the pending entry.
            Guid customId = Guid.NewGuid();

            _calibrationDownloadsLock.EnterWriteLock();
            try
            {
                // The entry is added before the service call so the transfer callbacks can find it
                // by customId. Its empty IccFile keeps it out of the lookups in GetIccProfileAsync
                // until a file arrives.
                _calibrationDownloads.Add(customId, new LantavoMediaIccCacheEntry(targetId, mediaIdentifier, printModeIdentifier, string.Empty));
            }
            finally
            {
                _calibrationDownloadsLock.ExitWriteLock();
            }

	        bool result = _communicationContext.Execute(service => service.ServiceRequestIccDownload(customId, targetId, mediaIdentifier, printModeIdentifier),
		        "service.ServiceRequestIccDownload(customId,targetId,mediaIdentifier,printModeIdentifier)", "RequestIccProfile");

	        // A failed request removes its pending entry, so nothing is left under this customId.
	        if (!result)
	        {
		        RemoveCalibrationDownload(customId);
	        }

	        return result;
        }

        /// <summary>
        /// Dictionary.Remove has no effect when the key is absent, so removing the same customId
        /// twice is allowed.
        /// </summary>
        private void RemoveCalibrationDownload(Guid customId)
        {
            _calibrationDownloadsLock.EnterWriteLock();
            try
            {
                _calibrationDownloads.Remove(customId);
            }
            finally
            {
                _calibrationDownloadsLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// clears the icc-file cache
        /// </summary>
        private void ClearCache()
        {
            _calibrationDownloadsLock.EnterWriteLock();
            try
            {
                _calibrationDownloads.Clear();
            }
            finally
            {
                _calibrationDownloadsLock.ExitWriteLock();
            }

            _calibrationDownloads.Clear();

            // Creates the profile directory if it is missing, otherwise calls DeleteContent with
            // false.
            ILantavoDirectoryInfo dir = _fileSystemFactory.CreateDirectoryInfo(_iccFilePath);
            if (!dir.Exists)
            {
                dir.Create();
            }
            else
            {
                dir.DeleteContent(false);
            }
        }

        #endregion

        #region ILantavoDownloadAcceptor

        /// <summary>
        /// Handles the sending of icc-file-data 
        /// </summary>
        /// <param name="interactionId">interactionId</param>
        /// <param name="customId">customId</param>
        /// <param name="interactionCategory">the identification for the category</param>
        /// <param name="fileInfoBasic">struct with the file-data</param>
        /// <returns>filePath, trueFalse</returns>
        public Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            // Other categories, and ICC transfers without a matching entry, go to
            // GetDownloadPathUnhandled.
            if (interactionCategory == LantavoInteractionCategory.IccProfile)
            {
                if (customId.HasValue)
                {
                    LantavoMediaIccCacheEntry cacheEntry;

                    _calibrationDownloadsLock.EnterReadLock();
                    try
                    {
                        // TryGetValue leaves cacheEntry null when the customId is unknown, for
                        // example after a failed or canceled request removed it.
                        _calibrationDownloads.TryGetValue(customId.Value, out cacheEntry);
                    }
                    finally
                    {
                        _calibrationDownloadsLock.ExitReadLock();
                    }

                    if (cacheEntry != null)
                    {
                        // The path is _iccFilePath joined with the file name built by the entry,
                        // the same path InformDownloadFinished later computes as the default.
                        return new Tuple<string, bool>(System.IO.Path.Combine(_iccFilePath, cacheEntry.GenerateDownloadPath()), true);
                    }
                    LantavoTracer.TraceWarning("Received ICC file upload without fitting download request");
                }
                else
                {
                    LantavoTracer.TraceWarning("Received ICC file upload without customId");
                }
            }

            return this.GetDownloadPathUnhandled(interactionCategory);
        }

        /// <summary>
        /// Confirm sending is done
        /// </summary>
        /// <param name="interactionId">interactionId</param>
        /// <param name="customId">customId</param>
        /// <param name="interactionCategory">the identification for the category</param>
        /// <param name="canceled">flag, if send was canceled</param>
        /// <param name="finalFilePath">final filePath</param>
        /// <returns>true/false</returns>
        public bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            if (interactionCategory == LantavoInteractionCategory.IccProfile)
            {
                if (customId.HasValue)
                {
                    LantavoMediaIccCacheEntry cacheEntry = null;

                    _calibrationDownloadsLock.EnterReadLock();
                    try
                    {
                        _calibrationDownloads.TryGetValue(customId.Value, out cacheEntry);
                    }
                    finally
                    {
                        _calibrationDownloadsLock.ExitReadLock();
                    }

                    // A canceled download removes its pending entry. A GetIccProfileAsync call
                    // still polling for that key keeps waiting until some other entry gets a file
                    // or the 30 seconds run out.
                    if (cacheEntry != null && canceled)
                    {
                        RemoveCalibrationDownload(customId.Value);
                        LantavoTracer.TraceWarning("ICC profile download canceled");
                        return true;
                    }

                    if (cacheEntry != null)
                    {
                        // Comparing against this path shows whether the file landed where
                        // GetDownloadPath asked.
                        string defaultFilePath = System.IO.Path.Combine(_iccFilePath, cacheEntry.GenerateDownloadPath());

                        // A null finalFilePath is treated as the file already being at the default
                        // path.
                        finalFilePath = finalFilePath ?? defaultFilePath;
                        // string.Equals compares ordinally and case-sensitively, so a path that
                        // differs only in case or separators still takes the copy branch.
                        if (!string.Equals(finalFilePath, defaultFilePath))
                        {
                            try
                            {
                                // Copies the file into _iccFilePath so that cached entries always
                                // point to the default path. The false argument is passed through
                                // to CopyTo.
                                _fileSystemFactory.CreateFileInfo(finalFilePath).CopyTo(defaultFilePath, false);

                                LantavoTracer.TraceInfo("Copied: {0} -> {1}", finalFilePath, defaultFilePath);
                            }
                            catch (LantavoAccessException e)
                            {
                                // These three exception kinds are only traced. Execution
                                // continues, and the entry below is still set to defaultFilePath.
                                LantavoTracer.TraceException(e);
                            }
                            catch (LantavoPathException e)
                            {
                                LantavoTracer.TraceException(e);
                            }
                            catch (System.IO.IOException e)
                            {
                                LantavoTracer.TraceException(e);
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceInfo("Received: {0}", defaultFilePath);
                        }

                        // A non-empty IccFile makes the entry match the lookups in
                        // GetIccProfileAsync, which ends any polling for this key.
                        cacheEntry.IccFile = defaultFilePath;

                        return true;
                    }
                    // Reached when the customId has no entry in the cache.
                    LantavoTracer.TraceWarning("Received ICC file upload without fitting request");
                }
                else
                {
                    LantavoTracer.TraceWarning("Received ICC file upload without customId");
                }
            }

            return this.InformDownloadFinishedUnhandled(interactionCategory);
        }

        #endregion
    }
}
