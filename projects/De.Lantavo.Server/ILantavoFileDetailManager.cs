/*
 * Adds to the offline file-detail contract: asynchronous size detection for normal and error
 * files, lookup of a file detail by fingerprint, and cancelling detections for a set of
 * fingerprints.
 */
using De.DorraRo.Model;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoFileDetailManager : ILantavoFileDetailManagerOffline
    {
        void StartAsynchronousFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath);
        void StartAsynchronousErrorFileSizeDetection(LantavoFileInteractionCard interactionCard, string filePath);
        LantavoFileDetail GetFileDetailByFingerprint(string fileFingerprint);
        void CancelFileSizeDetections(IEnumerable<string> fileFingerprints);
    }
}
