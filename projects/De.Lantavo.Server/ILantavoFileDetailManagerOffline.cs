/*
 * Declares the calls that report file-detail progress for an interaction: a request for
 * client-side size detection, the start and end of a file detail, each finished page detail with
 * its index within the page details, and download completion with a success flag.
 */
using De.DorraRo.Model;
using System;

namespace De.Lantavo.Server
{
    public interface ILantavoFileDetailManagerOffline
    {
        void RequestClientFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath);
        void ClientFileDetailInit(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail);
        void ClientFileDetailDone(Guid interactionId, Guid? customId, LantavoFileDetail fileDetail);
        void ClientPageDetailDone(Guid interactionId, Guid? customId, LantavoPageDetail pageDetail, int indexWithinPageDetails);
        void DownloadComplete(LantavoFileInteractionCard interactionCard, string filePath, bool successful);
    }
}
