#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;

#endregion

namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    ///     A class for all job item related actions.
    /// </summary>
    public partial class LantavoJobItemsController : LantavoController, ILantavoJobItemsController
    {
        #region Private Classes

        private sealed partial class LantavoJobItemsControllerJobInfo : ILantavoClientJobInfoReadOnly
        {
            #region Public Events

            /// <summary>
            ///     This event occurs when a property of this object is changed.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            #endregion

            #region Methods

            private void AllowedSecurePrintingModes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                // Collection change handlers must not throw back into the collection that raised
                // them. Failures are only traced.
                try
                {
                    UpdateIsSubmittable();
                }
                catch (Exception exc)
                {
                    LantavoTracer.TraceException(exc);
                }
            }

            #endregion
            #region ILantavoJobInfo Implementation

            #region Private Methods

            /// <summary>
            ///     Raises the <see cref="PropertyChanged"/> event.
            /// </summary>
            /// <param name="propertyName">The name of the property whose value is changed.</param>
            private void OnPropertyChanged(string propertyName)
            {
                LantavoNewToolsPortable.Raise(PropertyChanged, this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
            #endregion
        }

        /// <summary>
        ///     This class represents a unit of work containing a job interaction with the processing queue.
        /// </summary>
        private sealed class LantavoJobItemsControllerInteractionCard : LantavoProcessSynchronizer<Guid>
        {
            #region Construction and Destruction

            /// <summary>
            ///     Initializes a new instance of the <see cref="LantavoJobItemsControllerInteractionCard"/> class.
            /// </summary>
            /// <param name="interactionId">The interaction identifier.</param>
            /// <param name="interactionCategory">The interaction category.</param>
            /// <param name="fileIndex">Index of the file.</param>
            /// <param name="blockingInteractions">The blocking interactions.</param>
            /// <param name="startingTask">The starting task.</param>
            /// <param name="completingTask">The completing task.</param>
            public LantavoJobItemsControllerInteractionCard(Guid interactionId, LantavoInteractionCategory interactionCategory, int fileIndex, IEnumerable<Guid> blockingInteractions,
                Func<LantavoProcessSynchronizer<Guid>, Task> startingTask, Func<LantavoProcessSynchronizer<Guid>, Task> completingTask)
                : base(true, blockingInteractions, action => LantavoDispatcherHelper.RunLowPriorityAsync(action), startingTask, completingTask)
            {
                _fileIndex = fileIndex;
                InteractionId = interactionId;
                InteractionCategory = interactionCategory;
                // The file is not known at creation. It is attached later through SetJobFile, and
                // sub-processes that run before then do nothing.
                JobFile = null;
            }

            #endregion

            #region Private Fields
            /// <summary>
            ///     The file index
            /// </summary>
            private readonly int _fileIndex;
            #endregion
            #region Public Methods

            /// <summary>
            /// The job file can be set only once and never to null. It returns false and traces a
            /// warning for a second assignment or for a null argument, and the existing file is
            /// kept.
            /// </summary>
            public bool SetJobFile(LantavoJobFile jobFile)
            {
                bool returnStatus;
                if(JobFile == null && jobFile != null)
                {
                    JobFile = jobFile;
                    returnStatus = true;
                }
                else
                {
                    // Both warnings can be logged when a file is already set and null is passed.
                    if(JobFile != null)
                    {
                        LantavoTracer.TraceWarning("JobFile already set.");
                    }
                    if(jobFile == null)
                    {
                        LantavoTracer.TraceWarning("JobFile must not be null.");
                    }
                    returnStatus = false;
                }
                return returnStatus;
            }

            /// <summary>
            ///     Adds a sub-process to perform with the implicit type as action once this
            ///     card has been allocated a slot to execute.
            /// </summary>
            /// <param name="isFinalSubProcess">
            ///     <c>true</c> if this sub-process completes this card; 
            ///     otherwise, <c>false</c>.
            /// </param>
            /// <param name="orderNumber">
            ///     The order number of the sub-process relative to other
            ///     sub-processes.
            /// </param>
            /// <param name="action">
            ///     The action to be performed within this sub-process;
            ///     or <c>null</c> if no action is to be performed.
            /// </param>
            /// <returns>
            ///     <c>true</c> in case the sub-process has been successfully added;
            ///     <c>false</c> in case a sub-process already existed for the
            ///     specified order number.
            /// </returns>
            public bool AddSubProcess(bool isFinalSubProcess, int orderNumber, Action<LantavoJobFile, int> action)
            {
                // The caller's action is wrapped so that it runs with the job file known when the
                // sub-process executes, not when it was added. If no file has been set by then,
                // the action is skipped.
                return base.AddSubProcess(isFinalSubProcess, orderNumber, delegate
                {
                    if(action != null)
                    {
                        // call back with currently obtained (actual) jobFile
                        if(JobFile != null)
                        {
                            // The file index is the one fixed at construction. It is passed along
                            // so the callback knows the file's position without looking it up.
                            action(JobFile, _fileIndex);
                        }
                    }
                });
            }
            #endregion

            #region ILantavoProcessInteractionCardBasic Members
            /// <summary>
            ///     Gets the identifier of the interaction.
            /// </summary>
            /// <value>The interaction id.</value>
            public Guid InteractionId { get; private set; }

            /// <summary>
            ///     Gets the interaction category.
            /// </summary>
            /// <value>The interaction category.</value>
            public LantavoInteractionCategory InteractionCategory { get; private set; }

            /// <summary>
            ///     The (yet to become) file associated with this card.
            /// </summary>
            public LantavoJobFile JobFile { get; private set; }

            #endregion
        }

        #endregion

        #region Controller Synchronization

        /// <summary>
        ///     Adds the jobs in a lump.
        /// </summary>
        /// <param name="jobKey">The job key.</param>
        /// <param name="fileInfos">The job file infos.</param>
        /// <param name="neighborJobPage">A dummy page positioned near the job.</param>
        /// <param name="jobType">Type of the job - for dynamic job types only.</param>
        /// <param name="ignoreFileExtensionCheckOption">ignoreFileExtensionCheckOption.</param>
        /// <returns>The number of files actually added.</returns>
        private async Task<int> AddFilesAsync(Guid jobKey, IEnumerable<ILantavoFileInfoBasic> fileInfos, LantavoJobTypes jobType,
            LantavoJobPage neighborJobPage = null, bool? ignoreFileExtensionCheckOption = null)
        {
            LantavoJobItem jobItem;
            // A missing job item is not an error. A new one is built under the same key so the
            // files still have somewhere to go.
            if (!TryGetJobItemNotNull(jobKey, out jobItem))
            {
                LantavoTracer.TraceWarning("JobItem not found, using new Print-job instead. JobKey = {0}", jobKey);
                // The type is derived only when the caller gave none. Without a host printer it
                // stays None; a color-capable printer gives Color, any other printer gives Print.
                if (jobType == LantavoJobTypes.None)
                {
                    jobType = _hostPrinter == null
                        ? LantavoJobTypes.None
                        : _hostPrinter.PrinterDescription.SupportsColor ? LantavoJobTypes.Color : LantavoJobTypes.Print;
                    LantavoTracer.TraceWarning("the job type of the new job was not specified. Derived type {0} from the host printer color capabilities. This selection might not reflect the restrictions set by RBAC!", jobType);
                }
                jobItem = await ConstructNewJobItemAsync(jobKey, jobType);
            }
            if (fileInfos != null)
            {
                bool ignore;
                // An explicit option wins. Otherwise the flag stored for the job is used, and it
                // falls back to false when the job is unknown, so exclusions apply by default.
                if (ignoreFileExtensionCheckOption.HasValue)
                {
                    ignore = ignoreFileExtensionCheckOption.Value;
                }
                else
                {
                    LantavoJobItemsControllerJobInfo jobInfo;
                    if (_jobInfoCatalog.TryGetValue(jobKey, out jobInfo))
                    {
                        ignore = jobInfo.IgnoreFileExtensionCheck;
                    }
                    else
                    {
                        ignore = false;
                    }
                }
                // When the check is not ignored, files whose extension is in the excluded list are
                // dropped. The filtered sequence may be lazy, so each later Any or Count evaluates
                // it again.
                var filteredFileInfos = ignore
                    ? fileInfos
                    : LantavoSettingController.FilterAccordingFileExclusions(_settingController.Setting.FileFormatSetting.ExcludedFileExtensions, fileInfos, f => f.FullPath, false);

                // When every file was excluded, no adding task is started. The excluded count
                // below is still updated.
                if (filteredFileInfos.Any())
                {
                    Guid templateId;
                    LantavoJobItemsControllerJobInfo jobInfo;
                    // The template id comes from the job info catalog. An unknown job uses
                    // Guid.Empty.
                    if (_jobInfoCatalog.TryGetValue(jobKey, out jobInfo))
                    {
                        templateId = jobInfo.TemplateId;
                    }
                    else
                    {
                        templateId = Guid.Empty;
                        LantavoTracer.TraceWarning("TemplateId not found, using {1} instead. JobKey = {0}", jobKey, templateId);
                    }

                    // The lock makes the null check and the assignment or chaining of
                    // _filesAddingTask one step. Without it, two concurrent callers could both see
                    // null and start overlapping adds.
                    lock (_filesAddingTaskLock)
                    {
                        if (_filesAddingTask == null)
                        {
                            // The first batch starts immediately. Its task becomes the anchor for
                            // any batch that arrives while it is still running.
                            _filesAddingTask = InitiateFilesAddingAsync(jobKey, filteredFileInfos, templateId, neighborJobPage);
                        }
                        else
                        {
                            // chain this task after the preceeding _filesAddingTask
                            _filesAddingTask = _filesAddingTask.ContinueWith(completedTask =>
                            {
                                // due to the closure we can expect that the filteredFileInfos
                                // has not yet been used when entering the then following new filesAddingTask
                                return InitiateFilesAddingAsync(jobKey, filteredFileInfos, templateId, neighborJobPage);
                            }).Unwrap();
                        }
                    }
                }
                // count addtively to a jobItem that might be conentionally new or already existing
                jobItem.ExcludedCount += fileInfos.Count() - filteredFileInfos.Count();
                // The result counts files after filtering, not files confirmed as added. For
                // example, 5 infos with 2 excluded return 3 and raise ExcludedCount by 2.
                return filteredFileInfos.Count();
            }
            // With null fileInfos nothing is filtered or counted, but a missing job item has still
            // been created above.
            return 0;
        }
        #endregion

        #region ILantavoJobItemsController Members

        #region with no explicitly required JobKey

        /// <summary>
        ///     Requests a new job item, optionally derived from an already existing job item.
        /// </summary>
        /// <param name="jobKey">The key indentifier for the job.</param>
        /// <param name="jobType">Type of the job - for dynamic job types only.</param>
        /// <param name="jobItemId">The identifier for an existing job item from which to obtain its JobOptions or <c>null</c>.</param>
        /// <param name="onlyNotPrintedItems">
        ///     <c>true</c> to use only not printed items of the given job item;
        ///     <c>false</c> to use all items;
        ///     <c>null</c> to apply last used option.
        /// </param>
        /// <param name="overrideTemplateType">
        ///   The overriden template type.
        /// </param>
        /// <param name="overrideTemplateId">
        ///   The overriden template id.
        /// </param>
        /// <param name="securityToken">
        ///     The token verifying the authenticity of the job item referenced by
        ///     <paramref name="jobItemId"/> or <c>null</c>.
        ///     This parameter always has to be <c>null</c> in case the job item is local and therefore has not been
        ///     queried from the server.
        /// </param>
        /// <param name="doColorDetection">
        ///     A value indicating whether color detection should be performed on the given files.
        /// </param>
        /// <param name="ignoreFileExtensionCheck">
        ///     indicating whether detection of file extension should be performed on the given files.
        /// </param>
        /// <returns> A task representing this operation and yielding <c>true</c> in case of success; <c>false</c> otherwise.</returns>
        public async Task<bool> RequestJobItemAsync(Guid jobKey, LantavoJobTypes jobType,
            long? jobItemId = null, bool? onlyNotPrintedItems = null,
            LantavoTemplateType overrideTemplateType = LantavoTemplateType.LantavoNone, Guid overrideTemplateId = default(Guid),
            string securityToken = null,
            bool doColorDetection = false,
            bool ignoreFileExtensionCheck = false)
        {
            // A fresh custom id marks this request. It is stored on the job info before the post,
            // so the result can be matched to this request.
            var newCustomId = Guid.NewGuid();
            // The catalog update runs on the dispatcher under the catalog lock. The job info
            // therefore exists, with this custom id, before RequestJobItemPost is called.
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
            {
                lock (_jobCatalogLock)
                {
                    // AddOrUpdateJobInfo is expected to leave an entry for jobKey, because the
                    // indexer on the next line reads it without checking.
                    AddOrUpdateJobInfo(jobKey, null, Guid.Empty, null, LantavoJobItemResult.LantavoNone, doColorDetection, ignoreFileExtensionCheck);
                    _jobInfoCatalog[jobKey].CustomId = newCustomId;
                }
            }).ConfigureAwait(false);

            // After ConfigureAwait(false) the post may run on a thread-pool thread rather than the
            // dispatcher.
            return RequestJobItemPost(jobType, jobItemId, onlyNotPrintedItems,
                overrideTemplateType, overrideTemplateId, securityToken, newCustomId);
        }

        #endregion with no explicitly required JobKey

        #endregion ILantavoJobItemsController Members

        #region ILantavoDownloadAcceptor Members

        /// <summary>
        ///     Waits until no file download is pending any more.
        /// </summary>
        /// <returns>A task representing the operation.</returns>
        public async Task AwaitPendingFileDownloadsAsync()
        {
            // This polls every 100 ms until no download is pending. It returns at once when there
            // is no transfer manager, and it has no timeout or cancellation.
            while ((_jobTransferManager != null) && _jobTransferManager.DownloadPending)
            {
                await Task.Delay(100);
            }
        }

        #endregion ILantavoDownloadAcceptor Members
    }
}
