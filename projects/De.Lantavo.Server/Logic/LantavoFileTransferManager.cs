/*
 * Sends files from the server's pool to clients by resolving fingerprints to pool paths and
 * handing each transfer to a LantavoFileTransferAssistant. The constructor builds the assistant
 * with a receiver proxy whose five delegates are this class's private Call methods. Each of those
 * forwards one step of the transfer (initiate, begin, end, cancel, package) to a client through
 * the callback manager. Client replies and save requests enter through the public Handle methods
 * and are passed to the assistant by interaction id. RequestFileUpload decides which fingerprints
 * can be served and starts those transfers on a background task. Dispose disposes the assistant;
 * after that, RequestFileUpload, InitiateFileInteraction and HandleProcessFileInteractionReply
 * throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using De.DorraRo;
using De.DorraRo.FileSystem;
using Ninject;

namespace De.Lantavo.Server.Logic
{
    public sealed class LantavoFileTransferManager : ILantavoFileTransferManager, IDisposable
    {
        /// <summary>
        /// Created and owned by this instance, and disposed in Dispose(true).
        /// </summary>
        private readonly ILantavoFileTransferAssistant _fileTransferAssistant;
        private readonly ILantavoCallbackManager _callbackManager;
        private readonly ILantavoJobManager _jobManager;

        private bool _disposed;

        [Inject]
        [LantavoTraceEntryExit]
        public LantavoFileTransferManager(ILantavoCallbackManager callbackManager, ILantavoJobManager jobManager, ILantavoSettingManager settingManager, ILantavoFileSystemFactory fileSystemFactory)
        {
            if (callbackManager == null) throw new ArgumentNullException("callbackManager");
            if (jobManager == null) throw new ArgumentNullException("jobManager");
            if (settingManager == null) throw new ArgumentNullException("settingManager");
            if (fileSystemFactory == null) throw new ArgumentNullException("fileSystemFactory");

            _callbackManager = callbackManager;
            _jobManager = jobManager;
            // Outgoing transfer steps run through the proxy delegates below. The package size from
            // the server settings sets how the assistant splits a file into packages.
            _fileTransferAssistant = new LantavoFileTransferAssistant(
                new LantavoFileReceiverProxy(CallInitiateFileInteraction, CallBeginSaveFile, CallEndSaveFile, CallCancelSaveFile, CallSaveFilePackage),
                fileSystemFactory,
                settingManager.ServerSetting.UploadPackageSize);
        }

        /// <summary>
        /// Returns the fingerprints that cannot be served, while transfers of the available ones
        /// start asynchronously. For example, take fingerprints A, B and C, where B has no pool
        /// path and C's file is absent on disk while checkFiles is true. The call returns [B, C].
        /// If transferOnlyIfNoUnavailable is true, nothing is sent; otherwise A is initiated in the
        /// background.
        /// </summary>
        [LantavoTraceEntryExit]
        public IEnumerable<string> RequestFileUpload(Guid clientId, Guid? customId, LantavoInteractionCategory uploadCategory, IEnumerable<string> fileFingerprints, bool checkFiles, bool transferOnlyIfNoUnavailable)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (fileFingerprints == null) throw new ArgumentNullException("fileFingerprints");
            var filePaths = _jobManager.GetFilePoolFilePathsByFingerprints(fileFingerprints, false); // if one file is missing, maybe an other client already removed the file. We will do transfer with the remaining files now.
            var availableFingerprints = new List<string>();
            var unavailableFingerprints = new List<string>();
            foreach (string fileFingerprint in fileFingerprints)
            {
                string filePath;
                // A missing key and a null path both mark the fingerprint as unavailable.
                if (filePaths.TryGetValue(fileFingerprint, out filePath) && filePath != null)
                {
                    // With checkFiles false, the file's existence on disk is not checked, and
                    // every fingerprint with a path counts as available.
                    if (checkFiles && !IsLocallyAccessible(filePath))
                    {
                        unavailableFingerprints.Add(fileFingerprint);
                        LantavoTracer.TraceWarning("unaccessible: {1} [{0}] {2}", "?", filePath, fileFingerprint);
                    }
                    else
                    {
                        availableFingerprints.Add(fileFingerprint);
                    }
                }
                else
                {
                    unavailableFingerprints.Add(fileFingerprint);
                }
            }
            // All-or-nothing mode: a single unavailable fingerprint cancels the whole transfer,
            // and the caller still gets the list.
            if (unavailableFingerprints.Any() && transferOnlyIfNoUnavailable)
            {
                LantavoTracer.TraceInfo("Transfer not started due to unavailable fingerprints.");
                return unavailableFingerprints;
            }
            // The task is not awaited, so the method returns before any interaction starts, and
            // errors inside the loop do not reach the caller. Files are initiated one after
            // another with no interaction-id callback.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                foreach (var fileFingerprint in availableFingerprints)
                {
                    // The indexer cannot miss here: only fingerprints that had a non-null path in
                    // filePaths were added to availableFingerprints.
                    ILantavoFileInfoBasic fileInfo = new LantavoFileInfo(filePaths[fileFingerprint], fileFingerprint);
                    InitiateFileInteraction(clientId, customId, uploadCategory, fileInfo, null, null);
                }
            });
            return unavailableFingerprints;
        }

        [LantavoTraceEntryExit]
        public Guid InitiateFileInteraction(Guid clientId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption, Action<Guid?, Guid> handleInteractionId)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            return _fileTransferAssistant.InitiateFileInteraction(clientId, customId, interactionCategory, fileInfoBasic, fileDetectionOption, handleInteractionId);
        }

        [LantavoTraceEntryExit]
        public void HandleProcessFileInteractionReply(Guid clientId, Guid interactionId, bool transferNeeded)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            // The assistant returns false for an interaction id it does not know; that case is
            // traced, not thrown.
            var handled = _fileTransferAssistant.HandleProcessFileInteractionReply(interactionId, transferNeeded);
            if (!handled)
            {
                LantavoTracer.TraceThisCannotHappen("HandleProcessFileInteractionReply({0}, {1}, {2}) without InitiateFileInteraction.", clientId, interactionId, transferNeeded);
            }
        }

        /// <summary>
        /// Relays a reply about whether a transfer is needed to the client identified by senderId.
        /// </summary>
        public void CallProcessFileInteractionReply(Guid senderId, Guid interactionId, Guid? customId, bool transferNeeded)
        {
            _callbackManager.Execute(senderId, service => service.ServiceCallbackProcessFileInteractionReply(interactionId, customId, transferNeeded));
        }

        public void HandleInitiateSaveFile(Guid interactionId, Guid? customId, string targetFilePath, long sourceFileSize, Action<bool> callbackFinishSaveFile)
        {
            _fileTransferAssistant.HandleInitiateSaveFile(interactionId, customId, targetFilePath, sourceFileSize, callbackFinishSaveFile);
        }

        public void HandleBeginSaveFile(Guid interactionId)
        {
            _fileTransferAssistant.HandleBeginSaveFile(interactionId);
        }

        public void HandleEndSaveFile(Guid interactionId)
        {
            _fileTransferAssistant.HandleEndSaveFile(interactionId);
        }

        public void HandleCancelSaveFile(Guid interactionId)
        {
            _fileTransferAssistant.HandleCancelSaveFile(interactionId);
        }

        public void HandleSaveFilePackage(Guid interactionId, byte[] package)
        {
            _fileTransferAssistant.HandleSaveFilePackage(interactionId, package);
        }

        /// <summary>
        /// Returns true only when File.Exists reports the file. A null path, or any of the caught
        /// exceptions after it is traced, yields false.
        /// </summary>
        private static bool IsLocallyAccessible(string filePath)
        {
            if (filePath == null)
            {
                return false;
            }
            try
            {
                return File.Exists(filePath);
            }
            catch (ArgumentException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "FileInfo.Constructor throws an ArgumentException, if the file path is empty or invalid.");
            }
            catch (PathTooLongException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "FileInfo.Constructor throws a PathTooLongException, if the file path exceed the system-defined maximum length.");
            }
            catch (NotSupportedException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "FileInfo.Constructor throws a NotSupportedException, if the file path contains a colon in the middle of the string.");
            }
            catch (UnauthorizedAccessException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "FileInfo.Constructor throws an UnauthorizedAccessException, if the access to the file is denied.");
            }
            catch (System.Security.SecurityException e)
            {
                LantavoTracer.TraceExceptionMessageAndType(e, "FileInfo.Constructor throws a SecurityException, if the caller does not have the required permission.");
            }
            return false;
        }

        [LantavoTraceEntryExit]
        private void CallInitiateFileInteraction(Guid receiverId, Guid interactionId, Guid? customId, 
                                                 LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic, LantavoFileDetectionOption fileDetectionOption)
        {
            // A LantavoFileInfoBasic is built from the interface instance before it is sent to
            // the client callback.
            _callbackManager.Execute(receiverId, service => service.ServiceCallbackInitiateFileInteraction(interactionId, customId, interactionCategory,LantavoFileInfoBasic.CreateFrom(fileInfoBasic), fileDetectionOption));
        }

        /// <summary>
        /// This method and the other Call methods each run one callback on the client identified by
        /// receiverId, tagged with the interaction id and custom id.
        /// </summary>
        [LantavoTraceEntryExit]
        private void CallBeginSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            _callbackManager.Execute(receiverId, service => service.ServiceCallbackBeginSaveFile(interactionId, customId));
        }

        [LantavoTraceEntryExit]
        private void CallEndSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            _callbackManager.Execute(receiverId, service => service.ServiceCallbackEndSaveFile(interactionId, customId));
        }

        [LantavoTraceEntryExit]
        private void CallCancelSaveFile(Guid receiverId, Guid interactionId, Guid? customId)
        {
            _callbackManager.Execute(receiverId, service => service.ServiceCallbackCancelSaveFile(interactionId, customId));
        }

        private void CallSaveFilePackage(Guid receiverId, Guid interactionId, Guid? customId, byte[] package)
        {
            _callbackManager.Execute(receiverId, service => service.ServiceCallbackSaveFilePackage(interactionId, customId, package));
        }

        /// <summary>
        /// When disposing is false, the assistant is left untouched. _disposed is set in either
        /// case, so repeated Dispose calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && _fileTransferAssistant != null)
                {
                    _fileTransferAssistant.Dispose();
                }
                _disposed = true;
            }
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
