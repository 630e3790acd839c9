/*
 * Mirrors the file transfer callbacks of ILantavoServiceCallback, where each save call is tied to
 * an interaction id plus an optional custom id.
 */
using System;
using De.DorraRo.FileSystem;

namespace De.DorraRo
{
    public interface ILantavoServiceCallbackFileTransfer
    {
        void ServiceCallbackProcessFileInteractionReply(Guid interactionId, Guid? customId, bool transferNeeded);

        void ServiceCallbackInitiateFileInteraction(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, LantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption);

        void ServiceCallbackBeginSaveFile(Guid interactionId, Guid? customId);

        /// <summary>
        /// One-way in the WCF contract, as is the cancel, while the begin and package calls wait
        /// for their reply.
        /// </summary>
        void ServiceCallbackEndSaveFile(Guid interactionId, Guid? customId);

        void ServiceCallbackCancelSaveFile(Guid interactionId, Guid? customId);

        void ServiceCallbackSaveFilePackage(Guid interactionId, Guid? customId, byte[] package);

        /// <summary>
        /// These two status callbacks sit in the software update region of the WCF contract.
        /// </summary>
        void ServiceCallbackNotifyPackageInstallationStatus(Guid packageId, LantavoPackageInstallationStatus status);

        void ServiceCallbackNotifyUpdatePackageStatus(Guid updateId, LantavoUpdatePackageStatus status);
    }
}
