/*
 * Keeps stamp image files available on disk and takes in downloaded stamp images. After each
 * successful update of the active list, a download is requested for every entry whose resolved
 * image file is missing. As the download acceptor for ImageForStamp interactions, this controller
 * says where each download goes and puts the finished file in place. The custom id carries the
 * entry Id in the first long of a Guid, with 0 as the second. Both acceptor methods decode that id
 * to find the entry, and go to the Unhandled helpers for other categories, a missing id or an
 * unknown entry.
 */
using System;
using System.IO;
using System.Linq;
using De.Lantavo.Client.Common;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient
{
    public class LantavoLocalStampImageController : LantavoImagePresetController
    {
        /// <summary>
        /// Turns an entry's RelativeFileName into the local file path used both for the existence
        /// check and as the download target.
        /// </summary>
        private ILantavoStampPresetProvider _stampPresetProvider;

        public LantavoLocalStampImageController(ILantavoCommunicationContext communicationContext, ILantavoChangesManager changesManager, ILantavoConnectionController connectionController, ILantavoStampPresetProvider stampPresetProvider, ILantavoFileTransferController fileTransferController)
            : base(communicationContext, changesManager, connectionController)
        {
            if (fileTransferController == null)
            {
                throw new ArgumentNullException("fileTransferController");
            }

            _stampPresetProvider = stampPresetProvider;
            ActiveListEntriesUpdatedSuccessfully += Own_ActiveListEntriesUpdatedSuccessfully;

            // Registers this controller to receive the download callbacks for ImageForStamp
            // interactions.
            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.ImageForStamp, this);
        }

        private void Own_ActiveListEntriesUpdatedSuccessfully(object sender, EventArgs e)
        {
            try
            {
                // Iterates all list entries, not only active ones; the first exception ends the
                // loop and is traced.
                foreach (var imageEntry in AllListEntries.Where(x => File.Exists(_stampPresetProvider.ResolveImagePath(x.RelativeFileName)) == false))
                {
                    // The custom id packs the entry Id with 0; wrapping it in an array and taking
                    // First gives back the same Guid.
                    RequestImageDownload(new[] { LantavoNewToolsPortable.LongsToGuid(new Tuple<long, long>(imageEntry.Id, 0)) }.First(), imageEntry);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Runs the download request through the communication context and returns its bool result.
        /// </summary>
        private bool RequestImageDownload(Guid? customId, LantavoImageEntry imageEntry)
        {
            return CommunicationContext.Execute(service => service.ServiceRequestStampImageDownload(customId, imageEntry), "service.ServiceRequestStampImageDownload(customId, imageEntry)", "RequestImageDownload");
        }

        public override Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory,  ILantavoFileInfoBasic fileInfoBasic)
        {
            if(interactionCategory != LantavoInteractionCategory.ImageForStamp)
            {
                return this.GetDownloadPathUnhandled(interactionCategory);
            }

            if(customId.HasValue)
            {
                // Only the first long of the custom id is compared with the entry Id.
                var imageEntry = AllListEntries.FirstOrDefault(x => x.Id == customId.Value.GuidToLongs().Item1);
                if (imageEntry != null)
                {
                    return new Tuple<string, bool>(_stampPresetProvider.ResolveImagePath(imageEntry.RelativeFileName), true);    
                }

                LantavoTracer.TraceWarning("Received stamp image upload without fitting image entry");
                return this.GetDownloadPathUnhandled(interactionCategory);
            }

            LantavoTracer.TraceWarning("Received stamp image upload without customId");
            return this.GetDownloadPathUnhandled(interactionCategory);
        }

        public override bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            if (interactionCategory != LantavoInteractionCategory.ImageForStamp)
            {
                return this.InformDownloadFinishedUnhandled(interactionCategory);
            }

            if (customId.HasValue)
            {
                var imageEntry = AllListEntries.FirstOrDefault(x => x.Id == customId.Value.GuidToLongs().Item1);
                if (imageEntry != null)
                {
                    var targetFilePath = _stampPresetProvider.ResolveImagePath(imageEntry.RelativeFileName);
                    // A null final path is treated as already being at the target, so no copy is
                    // made.
                    finalFilePath = finalFilePath ?? targetFilePath;
                    // The comparison is ordinal and case-sensitive, so the same path in different
                    // letter case still gets copied.
                    if (!string.Equals(finalFilePath, targetFilePath))
                    {
                        try
                        {
                            // Overwrites any existing target; only IOException is caught, and
                            // other exception types reach the caller.
                            File.Copy(finalFilePath, targetFilePath, true);
                            LantavoTracer.TraceInfo("Copied: {0} -> {1}", finalFilePath, targetFilePath);
                        }
                        catch (IOException ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Received: {0}", targetFilePath);
                    }
                    // When the server is not offline, the image is also passed to the
                    // communication context with the entry's tag type. True is returned even if
                    // the local copy failed.
                    if (!CommunicationContext.ServerType.IsOffline())
                    {
                        CommunicationContext.CopyImageFile(targetFilePath, imageEntry.TagType, true);
                    }
                    return true;
                }

                LantavoTracer.TraceWarning("Received stamp image upload without fitting image entry");
                return this.InformDownloadFinishedUnhandled(interactionCategory);
            }

            LantavoTracer.TraceWarning("Received stamp image upload without customId");
            return this.InformDownloadFinishedUnhandled(interactionCategory);
        }
    }
}
