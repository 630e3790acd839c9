/*
 * Declares a disposable manager for file interactions between clients and the server. It covers
 * upload requests for a set of fingerprints, initiating an interaction that returns a Guid and
 * reports it through a callback, and handling or sending the reply on whether a transfer is
 * needed. Saving a file is split into initiate, begin, package, end and cancel calls, all keyed by
 * the interaction id, with packages passed as byte arrays.
 */
using De.DorraRo;
using De.DorraRo.FileSystem;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoFileTransferManager : IDisposable
    {
        IEnumerable<string> RequestFileUpload(Guid clientId, Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable);

        Guid InitiateFileInteraction(Guid clientId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId);

        void HandleProcessFileInteractionReply(Guid clientId, Guid interactionId, bool transferNeeded);

        void CallProcessFileInteractionReply(Guid senderId, Guid interactionId, Guid? customId, bool transferNeeded);

        void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile);

        void HandleBeginSaveFile(Guid interactionId);

        void HandleEndSaveFile(Guid interactionId);

        void HandleCancelSaveFile(Guid interactionId);

        void HandleSaveFilePackage(Guid interactionId, byte[] package);
    }
}
