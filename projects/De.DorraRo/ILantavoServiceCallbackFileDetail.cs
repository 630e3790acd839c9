/*
 * Mirrors the file and page detail callbacks of ILantavoServiceCallback with the same signatures,
 * each keyed by an interaction id plus an optional custom id.
 */
using System;
using System.Collections.Generic;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;

namespace De.DorraRo
{
    public interface ILantavoServiceCallbackFileDetail
    {
        /// <summary>
        /// This is the only request-reply call of this group in the WCF contract; the others are
        /// one-way.
        /// </summary>
        void ServiceCallbackHandleJobFileConstructed(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        void ServiceCallbackHandleFileDetailInitialized(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        void ServiceCallbackHandleFileDetailFinished(Guid interactionId, Guid? customId, LantavoJobFile jobFile);

        void ServiceCallbackHandlePageDetailFinished(Guid interactionId, Guid? customId, LantavoJobPage jobPage, LantavoPageDetail pageDetail, int indexWithinPageDetails);

        void ServiceCallbackRequestFileDetailDetection(Guid interactionId, Guid? customId, LantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor);
        /// <summary>
        /// Cancels several detections in one call, by their interaction ids.
        /// </summary>
        void ServiceCallbackCancelFileDetailDetection(IEnumerable<Guid> interactionIds);
    }
}
