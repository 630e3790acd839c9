using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common.Controllers
{
    public partial class LantavoJobItemsController : LantavoController, ILantavoJobItemsController
    {
        private async Task UpdatePrinterJobsAsync()
        {
            try
            {
                // Job infos for the host printer are cleared before waiting on the transfer
                // manager, even when no printer or transfer manager is set.
                RemoveAllJobInfos(_hostPrinter);

                if (_hostPrinter != null && _jobTransferManager != null)
                    await WaitForJobTransferManagerAsync();
            }
            catch (Exception ex)
            {
                // Failures are traced and swallowed, so callers never see an exception from this
                // refresh.
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Updates the list of scan templates locally if the user is logged on.
        /// </summary>
        /// <remarks>
        /// Executed on a normal priority.
        /// </remarks>
        private async Task UpdateScanTemplatesAsync()
        {
            var isLoggedOn = ConnectionController.IsLoggedOn;

            // When not logged on, null is passed to the merge so the visible list is still
            // updated, and no server call is made.
            var latestTemplates = isLoggedOn ? await GetLatestTemplatesAsync() : null;

            // The JobTemplateSubset list that's used for visualization is directly modified. Due to
            // threading complexities this must occur on the dispatcher thread of the user interfaces,
            // which is provided by the RunNormalPriorityAsync method
            await LantavoDispatcherHelper.RunNormalPriorityAsync(() => MergeJobTemplateSubsetList(latestTemplates));

            // The local file is written only for a logged on user. Offline servers and non-scanner
            // clients are filtered out later.
            if (isLoggedOn)
            {
                // Prepare a local copy of the template list on disk that can be used as data source
                // by forms applications etc. but not for output.                                
                await WriteScanTemplatesIfRequiredAsync(latestTemplates);
            }
        }

        /// <summary>
        /// Gets all latest templates from the server that are local or available on demand only.
        /// </summary>
        /// <returns>A list of templates or null if no templates were available or an error occurred.</returns>
        /// <remarks>
        /// Called by the background thread.
        /// </remarks>
        private async Task<IEnumerable<LantavoJobTemplateSubset>> GetLatestTemplatesAsync()
        {
            try
            {
                // The server call is traced under these names. Any exception is logged and turned
                // into a null result.
                return await CommunicationContext.ExecuteAsync(
                    service => service.ServiceGetUserTemplateSubsets(),
                    "service.ServiceGetUserTemplateSubsets()", "GetLatestTemplatesAsync");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "Thrown while getting latest template subsets.");
            }

            // Reached only after an exception, so null here means the fetch failed.
            return null;
        }

        /// <summary>
        /// Gets all templates for the given list of template IDs.
        /// </summary>
        /// <returns>A list of templates or null if no template IDs were given.</returns>
        /// <remarks>
        /// Called by the background thread.
        /// </remarks>
        private async Task<IEnumerable<LantavoJobTemplate>> GetTemplatesAsync(IEnumerable<Guid> templateIds)
        {
            // Null IDs give null, while an empty ID list gives an empty list.
            if (templateIds == null)
                return null;

            var templates = new List<LantavoJobTemplate>();

            // Download users template by template
            foreach (var templateId in templateIds)
            {
                // A failing template is traced and skipped, so the result can hold fewer templates
                // than IDs were given.
                try
                {
                    var template = await CommunicationContext.ExecuteAsync(
                        service => service.ServiceGetTemplate(templateId, false),
                        "service.ServiceGetTemplate(templateId, false)", "GetTemplatesAsync");

                    if (template != null)
                        templates.Add(template);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex, "Thrown while getting template with ID '{0}'.", templateId);
                }
            }

            return templates;
        }

        /// <summary>
        /// Writes an XML file with those templates, which are intended to be displayed, but without fixed template
        /// data. This file is intended for consumption for 3rd party tools like e.g. HorizonEnablementTool or forms
        /// element configurators.
        /// </summary>
        /// <param name="latestTemplates">A list of latest templates.</param>
        private async Task WriteScanTemplatesIfRequiredAsync(IEnumerable<LantavoJobTemplateSubset> latestTemplates)
        {
            // Only scanner clients write the template file.
            if (!ConnectionController.ClientType.HasFlag(LantavoClientTypes.Scanner))
                return;
            // Offline server types have nothing to download, so no file is written.
            if (LantavoNewToolsPortable.IsOffline(CommunicationContext.ServerType))
                return;
            if (latestTemplates == null)
                return;

            // Only templates that include scan or fax jobs are downloaded in full. Any other job
            // type is left out of the file.
            var onDemandScanTemplateIds = latestTemplates.
                Where(x => x.JobType.HasAny(LantavoJobTypes.Scan | LantavoJobTypes.Fax)).
                Select(x => x.Id).ToArray();

            // Only if requested try to get the full template list. So the writing of the data file can
            // be controlled externally. It's important for customers with many (e.g. 20000) templates
            // because then our customer portal must know about changes because the template list will
            // be written by our clients. This only makes sense if localApplications uses the list.
            var onDemandScanTemplates = await GetTemplatesAsync(onDemandScanTemplateIds);

            // A result without a value means the file could not be written. This is traced and not
            // rethrown.
            var result = CommunicationContext.WriteXmlFile(onDemandScanTemplates);
            if (!result.HasValue)
                LantavoTracer.TraceDebug("{0}: writing XML file not possible.", "LantavoJobTemplate");
        }

        public async Task InitiateFilesAddingAsync
            (Guid jobKey, IEnumerable<ILantavoFileInfoBasic> fileInfos, Guid templateId, LantavoJobPage neighborJobPage)
        {
            // the current job info is needed to decide whether to use color detection or not

            if (fileInfos != null)
            {
                // create placeholder job pages
                var placeholderJobPages = fileInfos.Select(x => Tuple.Create(x, new LantavoJobPage(x)
                {
                    SizeInfo = LantavoJobPageSizeInfoFactory.CreateDefaultSizeInfo(templateId)
                })).ToList();

                // insert the placeholder pages
                LantavoJobItemsControllerJobInfo catalogJobInfo;
                bool haveCatalogJobInfo;
                // The lock covers only the catalog lookup. The page insertion later runs on the
                // dispatcher without holding it.
                lock (_jobCatalogLock)
                    haveCatalogJobInfo = _jobInfoCatalog.TryGetValue(jobKey, out catalogJobInfo);

                if (haveCatalogJobInfo)
                {
                    // The page list is shown on screen, so inserting must run on the dispatcher
                    // thread and finish before the file adding below starts for these pages.
                    await LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                    {
                        var jobItem = catalogJobInfo.JobItem;
                        if (jobItem != null)
                        {
                            var reverseImportOrder = jobItem.ReverseImportOrder;
                            var insertionIndex = jobItem.JobPages.IndexOf(neighborJobPage);
                            // Example: with pages [A,B,C], neighbor B (index 1) and placeholders
                            // P1,P2, normal order inserts at 1 and 2, giving [A,P1,P2,B,C].
                            // Reverse order inserts at 2 each time, giving [A,B,P2,P1,C], so the
                            // placeholders land after the neighbor in reversed sequence.
                            if (insertionIndex < 0)
                                insertionIndex = reverseImportOrder ? 0 : jobItem.JobPages.Count;
                            else
                                insertionIndex += reverseImportOrder ? 1 : 0;
                            // if no neighborJobPage was provided, it is inserted at start or end
                            foreach (var x in placeholderJobPages)
                            {
                                jobItem.JobPages.Insert(insertionIndex, x.Item2);
                                // In reverse order the index stays fixed, so each new placeholder
                                // is placed ahead of the one inserted before it.
                                insertionIndex += reverseImportOrder ? 0 : 1;
                            }
                        }
                        else
                        {
                            LantavoTracer.TraceWarning("InitiateFilesAddingAsync: JobItem is null");
                        }
                    });
                }

                // call the base method
                foreach (var x in placeholderJobPages)
                    InitiateFileAdding(jobKey, x.Item1, templateId, x.Item2, haveCatalogJobInfo && catalogJobInfo.DoColorDetection);
            }
        }
    }
}   //namespace De.Lantavo.Client.Common.Controllers
