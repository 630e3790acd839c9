/*
 * Keeps per-job accounting settings, reacts to changes in template settings, and updates the job
 * items and working templates in the shared job catalog when other controllers raise events.
 * Catalog reads and writes take _jobCatalogLock, and updates that touch bound model objects are
 * posted to the dispatcher. StoreAccountingSetting saves a copy of a job's accounting setting,
 * keyed by job key or by job type depending on _accountingStorageKey, and ApplyAccountingSetting
 * later reads that copy back onto a job item. File upload events move a job file's preparation
 * progress through 0 to 50 and its status towards DataAcknowledged, while graphics engine events
 * are forwarded to the service through CommunicationContext. Most handlers trace exceptions
 * instead of letting them escape.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using De.Lantavo.Scanner;
using InfoSetsReferenceMapping = System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Generic.Dictionary<int, int>>;

namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoJobItemsController
        : LantavoController, ILantavoJobItemsController, ILantavoDownloadAcceptor, ILantavoServiceCallbackFileDetail, ILantavoServiceCallbackJobManagement,
          ILantavoFileDetailsProvider, ILantavoJobTemplateSubsetProvider
    {
        #region private methods

        /// <summary>
        /// Restores the stored accounting setting for a job unless the user accounting controller
        /// asks to clear accounting after submit for the job's type. The Print, Copy and Scan
        /// checks run in that order, and each matching one overwrites keepAccounting. For a job
        /// with both the Print and Scan flags, only the Scan clear setting decides.
        /// </summary>
        private void ApplyAccountingSetting(Guid jobKey, LantavoJobItem jobItem)
        {
            // Stays null when nothing is stored or keepAccounting is false, and a null here makes
            // the static overload clear the job item's accounting content.
            LantavoAccountingSetting accountingData = null;

            bool keepAccounting = true;
            if (jobItem.JobType.HasAny(LantavoJobTypes.Print))
            {
                keepAccounting = !_userAccountingController.ClearAccountingAfterSubmitPrint;
            }
            if (jobItem.JobType.HasAny(LantavoJobTypes.Copy))
            {
                keepAccounting = !_userAccountingController.ClearAccountingAfterSubmitCopy;
            }
            if (jobItem.JobType.HasAny(LantavoJobTypes.Scan))
            {
                keepAccounting = !_userAccountingController.ClearAccountingAfterSubmitScan;
            }

            if (keepAccounting)
            {
                lock (_jobCatalogLock)
                {
                    // The storage key picks the catalog to read; any other key value leaves
                    // accountingData null, so the job's accounting is cleared.
                    switch (_accountingStorageKey)
                    {
                        case LantavoAccountingStorageKey.TemplateId:
                            _accountingSettingCatalogByKey.TryGetValue(jobKey, out accountingData);
                            break;

                        case LantavoAccountingStorageKey.JobType:
                            _accountingSettingCatalogByType.TryGetValue(jobItem.JobType, out accountingData);
                            break;
                    }
                }
            }

            ApplyAccountingSetting(accountingData, jobItem);
        }

        /// <summary>
        /// With data, copies it into the job item's own setting, creating that setting when it is
        /// missing. With null, only clears the content of an existing setting and keeps the
        /// instance; a missing setting stays missing.
        /// </summary>
        private static void ApplyAccountingSetting(LantavoAccountingSetting accountingData, LantavoJobItem jobItem)
        {
            if (accountingData != null)
            {
                if (jobItem.AccountingSetting == null)
                {
                    jobItem.AccountingSetting = new LantavoAccountingSetting();
                }
                jobItem.AccountingSetting.CopyContentFrom(accountingData);
            }
            else
            {
                if (jobItem.AccountingSetting != null)
                {
                    jobItem.AccountingSetting.ClearContent();
                }
            }
        }

        /// <summary>
        /// Stores a copy, so later edits on the job item do not change the stored entry. A later
        /// call for the same key or job type overwrites the earlier entry. A null setting stores
        /// nothing and leaves any earlier entry in place.
        /// </summary>
        private void StoreAccountingSetting(Guid jobKey, LantavoJobItem jobItem)
        {
            if (jobItem.AccountingSetting != null)
            {
                var clone = new LantavoAccountingSetting();
                clone.CopyContentFrom(jobItem.AccountingSetting);

                // Takes the same lock as the reading overload, so a read never sees a half-written
                // catalog entry.
                lock (_jobCatalogLock)
                {
                    switch (_accountingStorageKey)
                    {
                        case LantavoAccountingStorageKey.TemplateId:
                            _accountingSettingCatalogByKey[jobKey] = clone;
                            break;

                        case LantavoAccountingStorageKey.JobType:
                            _accountingSettingCatalogByType[jobItem.JobType] = clone;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Asks every accounting setting on the catalog's job items and working templates to
        /// refresh. The accounting field handlers call it after any field or field collection
        /// change.
        /// </summary>
        private void RefreshAccountingSetting()
        {
            // Runs on the dispatcher because the refresh touches bound model objects.
            LantavoDispatcherHelper.RunNormalPriorityAsync(
                () =>
                {
                    // The lock is taken inside the dispatcher callback, when the work runs, not
                    // when it is queued.
                    lock (_jobCatalogLock)
                    {
                        foreach (var item in _jobInfoCatalog)
                        {
                            if (item.Value.JobItem != null)
                            {
                                item.Value.JobItem.AccountingSetting?.Refresh();
                            }
                            if (item.Value.WorkingTemplate != null)
                            {
                                item.Value.WorkingTemplate.AccountingSetting?.Refresh();
                            }
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the previous template settings collection
        /// to the one on the current connection setting. This keeps exactly one collection watched
        /// and stops the handler from being attached twice. All entries are then processed as new;
        /// without a connection setting, nothing is watched or processed.
        /// </summary>
        private void UpdateTemplateSettings()
        {
            if (_templateSettings != null)
            {
                _templateSettings.CollectionChanged -= TemplateSettings_CollectionChanged;
            }
            _templateSettings = ConnectionController.ConnectionSetting?.TemplateSettings;
            if (_templateSettings != null)
            {
                _templateSettings.CollectionChanged += TemplateSettings_CollectionChanged;
            }
            HandleNewTemplateSettings(_templateSettings);
        }

        /// <summary>
        /// For each template setting, takes a snapshot of the matching catalog entries under the
        /// lock and then works on them outside it. Entries whose job item has children get the
        /// setting's template applied, but only for a user template. Entries without children are
        /// rebuilt as a new job item of the same type.
        /// </summary>
        private void HandleNewTemplateSettings(IEnumerable<LantavoClientTemplateSetting> templateSettings)
        {
            if (templateSettings != null)
            {
                foreach (var templateSetting in templateSettings)
                {
                    var affectedInfos = new List<KeyValuePair<Guid, LantavoJobItemsControllerJobInfo>>();
                    lock (_jobCatalogLock)
                    {
                        // Compares job types for equality rather than with HasAny, so a job of
                        // combined types matches only a setting with that same combination.
                        affectedInfos.AddRange(_jobInfoCatalog.Where(e => e.Value.JobItem != null && e.Value.JobItem.JobType == templateSetting.JobTypes));
                    }

                    foreach (var info in affectedInfos)
                    {
                        if (info.Value.JobItem.HasChildren)
                        {
                            if (templateSetting.NewJobTemplateType == LantavoTemplateType.UserTemplate)
                            {
                                ApplyTemplate(info.Key, templateSetting.NewJobTemplateId, false, false);
                            }
                        }
                        else
                        {
                            ConstructNewJobItem(info.Key, info.Value.JobItem.JobType, false, false);
                        }
                    }
                }
            }
        }

        #endregion private methods
        #region event handlers

        private void UserAccountingController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                switch (e.PropertyName)
                {
                    // Only a switch to enforced secured printing acts here: NotSecured job items
                    // and working templates become Secured. Turning enforcement off changes no
                    // job.
                    case "EnforceSecuredPrint":
                        if (_userAccountingController.EnforceSecuredPrint)
                        {
                            lock (_jobCatalogLock)
                            {
                                foreach (var subset in _jobInfoCatalog)
                                {
                                    var jobItem = subset.Value.JobItem;
                                    var workingTemplate = subset.Value.WorkingTemplate;
                                    if (jobItem != null && jobItem.SecurePrintingMode == LantavoSecurePrintingMode.NotSecured)
                                    {
                                        jobItem.SecurePrintingMode = LantavoSecurePrintingMode.Secured;
                                    }
                                    if (workingTemplate != null && workingTemplate.SecurePrintingMode == LantavoSecurePrintingMode.NotSecured)
                                    {
                                        workingTemplate.SecurePrintingMode = LantavoSecurePrintingMode.Secured;
                                    }
                                }
                            }
                        }
                        break;
                    case "Authentication":
                        // On an authentication change, the scan job infos are rebuilt only when
                        // the server type is offline without print.
                        if (LantavoNewToolsPortable.IsOfflineWithoutPrint(ServerType))
                        {
                            ReconstructJobInfosForScan();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void GraphicsEngineController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // Takes over the graphics engine provider on every property change, whatever
                // property was named.
                GraphicsEngineProvider = _graphicsEngineController.GraphicsEngineProvider;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Keeps AccountingItem_PropertyChanged attached to each accounting field container in the
        /// collection: it is detached from removed or replaced items and attached to added ones.
        /// Move is not handled.
        /// </summary>
        private void AccountingFields_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Replace:
                        if (e.OldItems != null)
                        {
                            foreach (var oldItem in e.OldItems)
                            {
                                var container = oldItem as LantavoAccountingFieldContainer;
                                if (container != null)
                                {
                                    container.PropertyChanged -= AccountingItem_PropertyChanged;
                                }
                            }
                        }
                        if (e.NewItems != null)
                        {
                            foreach (var newItem in e.NewItems)
                            {
                                var container = newItem as LantavoAccountingFieldContainer;
                                if (container != null)
                                {
                                    container.PropertyChanged += AccountingItem_PropertyChanged;
                                }
                            }
                        }
                        break;
                    // A reset does not supply the old items, so their handlers cannot be detached,
                    // and a warning is traced instead.
                    case NotifyCollectionChangedAction.Reset:
                        LantavoTracer.TraceWarning("The AccountingFields collection was reset without being able to unregister the events.");
                        break;
                }

                // Runs after every action, including Move and Reset.
                RefreshAccountingSetting();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Any property change on an accounting field container refreshes all accounting settings
        /// in the catalog.
        /// </summary>
        private void AccountingItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                RefreshAccountingSetting();
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Posts to the dispatcher a pass that recomputes the media info subsets of every job area
        /// in the catalog's job items and working templates.
        /// </summary>
        private void MediaInfoController_MediaInfoSubsetsForTargetChanged(object sender, EventArgs e)
        {
            try
            {
                LantavoDispatcherHelper.RunNormalPriorityAsync(
                    () =>
                    {
                        foreach (var subset in _jobInfoCatalog)
                        {
                            if (subset.Value.JobItem != null)
                            {
                                foreach (var ja in subset.Value.JobItem.AllJobAreas())
                                {
                                    ja.UpdateUnitaryMediaInfoSubsets();
                                }
                            }
                            if (subset.Value.WorkingTemplate != null)
                            {
                                foreach (var ja in subset.Value.WorkingTemplate.AllJobAreas())
                                {
                                    ja.UpdateUnitaryMediaInfoSubsets();
                                }
                            }
                        }
                    }
                    );
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Recalculates the effective scaling placement of the job items' job areas; working
        /// templates are not touched. The lock is held for the whole pass, and an exception ends
        /// the pass for the remaining entries.
        /// </summary>
        private void TargetController_TargetsChanged(object sender, EventArgs e)
        {
            lock (_jobCatalogLock)
            {
                try
                {
                    foreach (var subset in _jobInfoCatalog.Values)
                    {
                        if (subset.JobItem != null)
                        {
                            foreach (var ja in subset.JobItem.AllJobAreas())
                            {
                                ja.CalculateEffectiveScalingPlacement(false);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex);
                }
            }
        }

        /// <summary>
        /// On a HostPrinter change, the job infos of the previous printer are removed while logged
        /// on, and the new printer is recorded. Job infos are then rebuilt on the thread pool,
        /// passing true when the printer does not support color.
        /// </summary>
        private void TargetController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == "HostPrinter")
                {
                    if (ConnectionController.IsLoggedOn)
                    {
                        RemoveAllJobInfos(_hostPrinter);
                    }
                    _hostPrinter = _targetController.HostPrinter;
                    if (_hostPrinter != null)
                    {
                        Task.Run(() => ReconstructJobInfos(!_hostPrinter.PrinterDescription.SupportsColor))
                            .WaitNot("LantavoJobItemsController.TargetController_PropertyChanged: ReconstructJobInfos");
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void ConnectionController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // A new connection setting brings a new template settings collection, so the
                // subscription is moved and its entries are applied.
                if (e.PropertyName == "ConnectionSetting")
                {
                    UpdateTemplateSettings();
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only when a host printer is set: builds one template subset per template from the
        /// catalog, writes scan templates if required, and then writes the job modify info file.
        /// Scan templates are written before the file, and each step is awaited in turn.
        /// </summary>
        private async Task HandleLogOffPendingAsync()
        {
            if (_hostPrinter != null)
            {
                var creationJobAreaSubsets = CreateJobAreaSubsetForJobInfoCatalog();
                await WriteScanTemplatesIfRequiredAsync(creationJobAreaSubsets);
                var fileTask = WriteJobModifyInfoFileAsync(creationJobAreaSubsets);
                await fileTask;
            }
        }

        /// <summary>
        /// The templates the jobs of the catalog are worked on with, one entry per template.
        /// </summary>
        private List<LantavoJobTemplateSubset> CreateJobAreaSubsetForJobInfoCatalog()
        {
            // Uses only entries with a job item and a non-empty template id, and groups them by
            // template id. Each group's job type and display name come from its first entry. For
            // example, two jobs on template A and one on template B give two subsets, with A's
            // taken from the first of its two jobs.
            lock (_jobCatalogLock)
            {
                return _jobInfoCatalog.Values.Where(x => x.JobItem != null && x.TemplateId != Guid.Empty)
                    .GroupBy(x => x.TemplateId)
                    .Select(x => new LantavoJobTemplateSubset { Id = x.Key, JobType = x.First().JobItem.JobType, DisplayName = x.First().JobItem.JobTitle })
                    .ToList();
            }
        }

        /// <summary>
        /// Writes which templates the open jobs were modified with, for the offline server; traced when it cannot be written.
        /// </summary>
        private Task WriteJobModifyInfoFileAsync(IEnumerable<LantavoJobTemplateSubset> jobTemplateSubsets)
        {
            // Writes on the thread pool. A result without a value means the file was not written,
            // which is traced at debug level.
            return Task.Run(() =>
            {
                if (!CommunicationContext.WriteXmlFile(jobTemplateSubsets).HasValue)
                    LantavoTracer.TraceDebug("{0}: writing XML file not possible.", "LantavoJobTemplateSubset");
            });
        }

        /// <summary>
        /// When the server's reply says no transfer is needed, a file still in Preparing jumps to
        /// 50 and DataAcknowledged, the same state a finished upload reaches. A file in any other
        /// status is left as it is.
        /// </summary>
        private void FileTransferController_FileInteractionReplyProcessed(object sender, LantavoFileInteractionReplyProcessedEventArgs e)
        {
            try
            {
                var interactionId = e.UploadId;
                AddSubProcessForFileInteraction(interactionId, false, 2, (jobFile, subProcessIndex) =>
                {
                    if (e.TransferNeeded == false)
                    {
                        if (jobFile.PreparationStatus == LantavoPreparationStatuses.Preparing)
                        {
                            jobFile.PreparationProgress = 50;
                            jobFile.PreparationStatus = LantavoPreparationStatuses.DataAcknowledged;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        private void FileUploadSenderEvents_FileTransferInitiated(object sender, LantavoFileTransferInitiatedEventArgs e)
        {
            // Do nothing
        }

        /// <summary>
        /// Marks the job file as Sending once the upload begins; FileTransferEnded later checks for
        /// this status.
        /// </summary>
        private void FileUploadSenderEvents_FileTransferBegun(object sender, LantavoFileTransferBegunEventArgs e)
        {
            try
            {
                var interactionId = e.UploadId;

                var interactionCard = GetInteractionCardByInteractionId(interactionId);
                if (interactionCard.JobFile != null)
                {
                    interactionCard.JobFile.PreparationStatus = LantavoPreparationStatuses.Sending;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// On a canceled upload, the job file goes back to NotPrepared with zero progress. Then,
        /// under a lock on the job file, it is detached from its job item and its interaction card
        /// is removed.
        /// </summary>
        private void FileUploadSenderEvents_FileTransferEnded(object sender, LantavoFileTransferEndedEventArgs e)
        {
            try
            {
                var interactionId = e.UploadId;

                var interactionCard = GetInteractionCardByInteractionId(interactionId);
                if (interactionCard.JobFile != null)
                {
                    if (e.Canceled)
                    {
                        interactionCard.JobFile.PreparationProgress = 0;
                        interactionCard.JobFile.PreparationStatus = LantavoPreparationStatuses.NotPrepared;
                        lock (interactionCard.JobFile)
                        {
                            interactionCard.JobFile.JobItem = null;
                            RemoveInteractionCard(interactionCard.InteractionId);
                        }
                    }
                    else if (interactionCard.JobFile.PreparationStatus == LantavoPreparationStatuses.Sending)
                    {
                        interactionCard.JobFile.PreparationProgress = 50;
                        interactionCard.JobFile.PreparationStatus = LantavoPreparationStatuses.DataAcknowledged;
                    }
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// The upload fills the first half of the preparation progress, with integer division: 80
        /// percent gives 40, and 99 gives 49.
        /// </summary>
        private void FileUploadSenderEvents_FileTransferProgressChanged(object sender, LantavoFileTransferProgressChangedEventArgs e)
        {
            try
            {
                var interactionId = e.UploadId;

                var interactionCard = GetInteractionCardByInteractionId(interactionId);
                if (interactionCard.JobFile != null)
                {
                    interactionCard.JobFile.PreparationProgress = e.ProgressPercentage / 2;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Only added template settings are processed; removed, replaced or reset settings leave
        /// existing jobs as they are.
        /// </summary>
        private void TemplateSettings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        HandleNewTemplateSettings(e.NewItems.OfType<LantavoClientTemplateSetting>());
                        break;
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }
        #endregion event handlers
        #region LantavoGraphicsEngineProvider event handlers

        /// <summary>
        /// Forwards each page detail the graphics engine produces to the service. The two strings
        /// name the call and this handler.
        /// </summary>
        protected virtual void GraphicsEngineProvider_PageDetailAvailable(object sender, LantavoGraphicsEngineProviderPageDetailEventArgs e)
        {
            try
            {
                CommunicationContext.Execute(
                    service =>
                    {
                        service.ServiceClientPageDetailDone(e.InteractionId, e.CustomId, e.PageDetail, e.IndexWithinPageDetails);
                    },
                    "service.ServiceClientPageDetailDone(e.InteractionId, e.CustomId, e.PageDetail, e.IndexWithinPageDetails)", "GraphicsEngineProvider_PageDetailAvailable"
                );
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Tells the service that file details for the interaction have started, passing the
        /// initial file detail.
        /// </summary>
        protected virtual void GraphicsEngineProvider_FileDetailsInitialized(object sender, LantavoGraphicsEngineProviderFileDetailEventArgs e)
        {
            try
            {
                CommunicationContext.Execute(
                    service =>
                    {
                        service.ServiceClientFileDetailInit(e.InteractionId, e.CustomId, e.FileDetail);
                    },
                    "service.ServiceClientFileDetailInit(e.InteractionId, e.CustomId, e.FileDetail)", "GraphicsEngineProvider_FileDetailsInitialized"
                );
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Tells the service that the file details for the interaction are complete.
        /// </summary>
        protected virtual void GraphicsEngineProvider_FileDetailsDone(object sender, LantavoGraphicsEngineProviderFileDetailEventArgs e)
        {
            try
            {
                CommunicationContext.Execute(
                    service =>
                    {
                        service.ServiceClientFileDetailDone(e.InteractionId, e.CustomId, e.FileDetail);
                    },
                    "service.ServiceClientFileDetailDone(e.InteractionId, e.CustomId, e.FileDetail)", "GraphicsEngineProvider_FileDetailsDone"
                );
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        #endregion LantavoGraphicsEngineProvider event handlers
    }
}
