/*
 * Keeps a local graphics engine in step with the server. Once the user is logged on, the worker
 * compares the published provider's version with the server's; on a mismatch or a missing provider
 * it stops and erases the local engine and asks the server to send a new package. The file
 * transfer controller then calls back GetDownloadPath, which supplies a fresh temporary zip path,
 * and InformDownloadFinished, which unpacks the zip into the engine folder, starts the provider
 * and deletes the zip. A random id made per instance travels with the request, so only downloads
 * carrying that id are installed. GraphicsEngineProvider is exposed only while the injected
 * provider reports itself initialized.
 */
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.FileSystem;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace De.Lantavo.Client.Common
{
    public class LantavoGraphicsEngineController : LantavoController, ILantavoGraphicsEngineController
    {
        /// <summary>
        /// Upper bound on erase attempts. Each failed attempt is followed by a 500 ms sleep, so an
        /// engine that never erases blocks the worker for about 10 × 0.5 s = 5 s before it gives
        /// up.
        /// </summary>
        private const int _maxEraseRetry = 10;
        /// <summary>
        /// Set once in the constructor, which rejects null. Initialize, stop and erase calls always
        /// go through this reference, whether or not it is currently published.
        /// </summary>
        private ILantavoGraphicsEngineProvider _injectedGraphicsEngineProvider;
        /// <summary>
        /// Holds the injected provider only after a successful start. It is null before that, after
        /// a failed start, and while an update replaces the engine.
        /// </summary>
        private ILantavoGraphicsEngineProvider _graphicsEngineProvider;
        /// <summary>
        /// The setter raises a change notification only when the reference actually changes, so
        /// assigning null twice notifies once.
        /// </summary>
        public ILantavoGraphicsEngineProvider GraphicsEngineProvider { get { return _graphicsEngineProvider; } private set { if (_graphicsEngineProvider != value) { _graphicsEngineProvider = value; OnPropertyChanged(GraphicsEngineProviderPropertyName); } } }
        public const string GraphicsEngineProviderPropertyName = "GraphicsEngineProvider";

        /// <summary>
        /// Runs the async update worker and is handed to FinalizeConstructor together with the base
        /// class state.
        /// </summary>
        private readonly LantavoTaskExecutionHelper _executorRequestGraphicsEngineDownload;
        /// <summary>
        /// Sent with the download request and compared in InformDownloadFinished, so packages not
        /// requested by this instance are ignored.
        /// </summary>
        private Guid _customId = Guid.Empty;
        /// <summary>
        /// Set by GetDownloadPath. InformDownloadFinished uses it when the callback passes a null
        /// path, and always uses it to delete the zip.
        /// </summary>
        private string _downloadedGraphicsEnginePackagePath = String.Empty;

        [LantavoTraceEntryExit]
        public LantavoGraphicsEngineController(
                ILantavoCommunicationContext communicationContext,
                ILantavoChangesManager changesManager,
                ILantavoConnectionController connectionController,
                ILantavoGraphicsEngineProvider graphicsEngineProvider,
                ILantavoFileTransferController fileTransferController)
                : base(communicationContext, changesManager, connectionController)
        {
            // Both dependencies are checked before anything is created or registered, so a
            // rejected call leaves no registration behind.
            if (graphicsEngineProvider == null)
            {
                throw new ArgumentNullException("graphicsEngineProvider");
            }
            if (fileTransferController == null)
            {
                throw new ArgumentNullException("fileTransferController");
            }

            _injectedGraphicsEngineProvider = graphicsEngineProvider;
            _customId = Guid.NewGuid();

            _executorRequestGraphicsEngineDownload = new LantavoTaskExecutionHelper("GraphicsEngineController-RequestGraphicsEngineDownload").SetWorker(RequestGraphicsEngineDownloadViaExecutionHelperAsync);

            // From here on the transfer controller calls GetDownloadPath and
            // InformDownloadFinished on this instance for graphics engine packages.
            fileTransferController.RegisterDownloadAcceptor(LantavoInteractionCategory.GraphicsEnginePackage, this);

            FinalizeConstructor(null, null, _executorRequestGraphicsEngineDownload);
        }

        [LantavoTraceEntryExit]
        public void RequestGraphicsEngineDownload()
        {
            LantavoTracer.TraceInfo("Requesting new graphics engine from server.");
            // Failures are only traced. The caller cannot tell whether the request reached the
            // server; installation happens later through the download callbacks.
            try
            {
                CommunicationContext.Execute(service => service.ServiceRequestGraphicsEngineDownload(_customId), "service.ServiceRequestGraphicsEngineDownload(_customId)", "RequestGraphicsEngineDownload");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
        }

        [LantavoTraceEntryExit]
        public string GetServerGraphicsEngineVersion()
        {
            try
            {
                // On any exception this returns an empty string, which the worker treats the same
                // as a server that reports no version.
                return CommunicationContext.Execute(service => service.ServiceGetGraphicsEngineVersion(), "service.ServiceGetGraphicsEngineVersion()", "GetServerGraphicsEngineVersion");
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
            return String.Empty;
        }

        public override bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath)
        {
            // Other categories go to the shared unhandled helper, and its result is returned
            // unchanged.
            if (interactionCategory != LantavoInteractionCategory.GraphicsEnginePackage)
            {
                return LantavoDownloadAcceptorExtensions.InformDownloadFinishedUnhandled(this, interactionCategory);
            }

            bool unpackedSuccessfully = false;
            // A null path from the transfer controller falls back to the path handed out by
            // GetDownloadPath.
            finalFilePath = finalFilePath ?? _downloadedGraphicsEnginePackagePath;
            // A missing or foreign id, or a canceled transfer, returns false without unpacking,
            // erasing or deleting anything.
            if (customId.HasValue &&
                customId.Value == _customId &&
                canceled == false)
            {
                LantavoTracer.TraceInfo("Download of graphics engine complete.");

                // A non-empty target folder is never overwritten. The unpack is skipped and the
                // flag stays false, which leads to the version erase below.
                if (Directory.Exists(GraphicsEngine.BelriVoFactory.GraphicsEngineFolder) && Directory.GetFiles(GraphicsEngine.BelriVoFactory.GraphicsEngineFolder).Any())
                {
                    LantavoTracer.TraceWarning("Skipping to unpack graphics engine. Target folder not empty.");
                }
                else
                {
                    // Every catch, including the final general one, only traces the same message.
                    // Any failure therefore just leaves unpackedSuccessfully false.
                    try
                    {
                        LantavoTracer.TraceInfo("Unpacking graphics engine.");
                        ZipFile.ExtractToDirectory(finalFilePath, GraphicsEngine.BelriVoFactory.GraphicsEngineFolder);
                        unpackedSuccessfully = true;
                    }
                    catch (InvalidDataException ex)
                    {
                        LantavoTracer.TraceError("File {0} could not be unpacked with exception {1}.", finalFilePath, ex.MessageAndType());
                    }
                    catch (ArgumentNullException ex)
                    {
                        LantavoTracer.TraceError("File {0} could not be unpacked with exception {1}.", finalFilePath, ex.MessageAndType());
                    }
                    catch (ArgumentException ex)
                    {
                        LantavoTracer.TraceError("File {0} could not be unpacked with exception {1}.", finalFilePath, ex.MessageAndType());
                    }
                    catch (PathTooLongException ex)
                    {
                        LantavoTracer.TraceError("File {0} could not be unpacked with exception {1}.", finalFilePath, ex.MessageAndType());
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        LantavoTracer.TraceError("File {0} could not be unpacked with exception {1}.", finalFilePath, ex.MessageAndType());
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        LantavoTracer.TraceError("File {0} could not be unpacked with exception {1}.", finalFilePath, ex.MessageAndType());
                    }
                    catch (NotSupportedException ex)
                    {
                        LantavoTracer.TraceError("File {0} could not be unpacked with exception {1}.", finalFilePath, ex.MessageAndType());
                    }
                    catch (FileNotFoundException ex)
                    {
                        LantavoTracer.TraceError("File {0} could not be unpacked with exception {1}.", finalFilePath, ex.MessageAndType());
                    }
                    catch (IOException ex)
                    {
                        LantavoTracer.TraceError("File {0} could not be unpacked with exception {1}.", finalFilePath, ex.MessageAndType());
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceError("File {0} could not be unpacked with exception {1}.", finalFilePath, ex.MessageAndType());
                    }
                }
                if (unpackedSuccessfully)
                {
                    LantavoTracer.TraceInfo("Install of local graphics engine complete.");
                    // The start result is ignored, so this method still returns true when
                    // extraction worked but the provider failed to initialize.
                    StartGraphicsEngineProvider();
                }
                else
                {
                    LantavoTracer.TraceWarning("Install of local graphics engine failed.");
                    // After a failed install, the injected provider's stored version is erased.
                    _injectedGraphicsEngineProvider.EraseGraphicsEngineVersion();
                }

                // delete zip file
                if (File.Exists(_downloadedGraphicsEnginePackagePath))
                {
                    // Deletion errors are traced only and never change the method's return value.
                    try
                    {
                        LantavoTracer.TraceInfo("Deleting downloaded graphics engine package.");
                        File.Delete(_downloadedGraphicsEnginePackagePath);
                    }
                    catch (ArgumentNullException ex)
                    {
                        LantavoTracer.TraceError("Failed to delete downloaded graphics engine package. {0}", ex.MessageAndType());
                    }
                    catch (ArgumentException ex)
                    {
                        LantavoTracer.TraceError("Failed to delete downloaded graphics engine package. {0}", ex.MessageAndType());
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        LantavoTracer.TraceError("Failed to delete downloaded graphics engine package. {0}", ex.MessageAndType());
                    }
                    catch (PathTooLongException ex)
                    {
                        LantavoTracer.TraceError("Failed to delete downloaded graphics engine package. {0}", ex.MessageAndType());
                    }
                    catch (IOException ex)
                    {
                        LantavoTracer.TraceError("Failed to delete downloaded graphics engine package. {0}", ex.MessageAndType());
                    }
                    catch (NotSupportedException ex)
                    {
                        LantavoTracer.TraceError("Failed to delete downloaded graphics engine package. {0}", ex.MessageAndType());
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        LantavoTracer.TraceError("Failed to delete downloaded graphics engine package. {0}", ex.MessageAndType());
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceError("Failed to delete downloaded graphics engine package. {0}", ex.MessageAndType());
                    }
                }
            }
            // True only when the matching, non-canceled package was extracted without an
            // exception.
            return unpackedSuccessfully;
        }

        public override Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic)
        {
            if (interactionCategory != LantavoInteractionCategory.GraphicsEnginePackage)
            {
                return LantavoDownloadAcceptorExtensions.GetDownloadPathUnhandled(this, interactionCategory);
            }

            // A path is handed out only for downloads carrying a custom id. Each call makes a new
            // random file name and overwrites the field, so the most recent call decides which zip
            // is later deleted.
            if (customId.HasValue)
            {
                _downloadedGraphicsEnginePackagePath = Path.Combine(LantavoNewTools.GetTempPath(), Guid.NewGuid().ToString() + ".zip");
                return new Tuple<string, bool>(_downloadedGraphicsEnginePackagePath, true);
            }
            // Returns null when the download has no custom id.
            return null;
        }

        [LantavoTraceEntryExit]
        public bool StartGraphicsEngineProvider()
        {
            // Initialize is called on every start. Publishing then depends only on the Initialized
            // flag afterwards.
            _injectedGraphicsEngineProvider.Initialize();
            if (_injectedGraphicsEngineProvider.Initialized)
            {
                GraphicsEngineProvider = _injectedGraphicsEngineProvider;
            }
            else
            {
                GraphicsEngineProvider = null;
            }
            // True exactly when the provider was published by this call.
            return GraphicsEngineProvider != null;
        }

        private async Task RequestGraphicsEngineDownloadViaExecutionHelperAsync()
        {
            if (_injectedGraphicsEngineProvider == null)
            {
                return;
            }

            // Nothing happens while not logged on, so no version query or erase is attempted
            // offline.
            if (ConnectionController.IsLoggedOn)
            {
                // With no published provider, the version check is skipped and the method goes
                // straight to erasing and downloading.
                if (GraphicsEngineProvider != null)
                {
                    // get version from server and compare
                    string versionFromServer = GetServerGraphicsEngineVersion();

                    // An empty version, including the failure result of
                    // GetServerGraphicsEngineVersion, keeps the current engine running.
                    if (String.IsNullOrEmpty(versionFromServer))
                    {
                        LantavoTracer.TraceWarning("Local graphics engine is {0}, but server didn't provide graphics engine version.", GraphicsEngineProvider.GraphicsEngineVersion);
                        return;
                    }

                    if (versionFromServer == GraphicsEngineProvider.GraphicsEngineVersion)
                    {
                        // graphics engine is up to date
                        return;
                    }
                    else
                    {
                        LantavoTracer.TraceInfo("Local graphics engine is {0}, server graphics engine is {1}. Stopping and downloading new package.", GraphicsEngineProvider.GraphicsEngineVersion, versionFromServer);
                        // Clearing the property on the dispatcher is awaited, so
                        // StopGraphicsEngine runs only after consumers have lost the published
                        // provider.
                        await LantavoDispatcherHelper.RunNormalPriorityAsync(() => GraphicsEngineProvider = null);
                        _injectedGraphicsEngineProvider.StopGraphicsEngine();
                    }
                }
                // Example: erase fails twice and then succeeds. The counter goes 10→9 (fail,
                // sleep), 9→8 (fail, sleep), 8→7 (success), and the loop exits with deleted true.
                // Thread.Sleep blocks the worker's thread during each wait.
                int eraseRetry = _maxEraseRetry;
                bool deleted = false;
                while (deleted == false && eraseRetry > 0)
                {
                    eraseRetry--;
                    deleted |= _injectedGraphicsEngineProvider.EraseGraphicsEngine();
                    if (deleted == false)
                    {
                        LantavoTracer.TraceWarning("Graphics engine not deleted successfully. Trying again {0} times", eraseRetry);
                        System.Threading.Thread.Sleep(500);
                    }
                }
                // A new package is requested only after a successful erase; otherwise the stored
                // version is erased instead.
                if (deleted)
                {
                    // request download
                    RequestGraphicsEngineDownload();
                }
                else
                {
                    LantavoTracer.TraceError("Graphics engine could not be deleted. Skipping to download new.");
                    _injectedGraphicsEngineProvider.EraseGraphicsEngineVersion();
                }
            }
        }
    }
}
