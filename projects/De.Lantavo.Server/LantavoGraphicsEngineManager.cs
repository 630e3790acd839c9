using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using De.DorraRo;
using De.DorraRo.FileSystem;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Manages the distribution of the graphics engine files to the clients
    /// </summary>
    public class LantavoGraphicsEngineManager : ILantavoGraphicsEngineManager
    {
        /// <summary>
        /// Graphics engine archive file name format
        /// </summary>
        private const String _graphicsEngineArchiveFileName = "GraphicsEngine{0}.zip";

        /// <summary>
        /// File transfer manager
        /// </summary>
        private readonly ILantavoFileTransferManager _fileTransferManager;

        /// <summary>
        /// Setting Manager
        /// </summary>
        private readonly ILantavoSettingManager _settingManager;

        /// <summary>
        /// This lock makes sure only one caller checks for the package and creates it at a time, so
        /// two requests cannot build the same archive at once.
        /// </summary>
        private object _multipleArchiveCreationLock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        [Inject]
        public LantavoGraphicsEngineManager(ILantavoFileTransferManager fileTransferManager, ILantavoSettingManager settingManager)
        {
            if (fileTransferManager == null)
            {
                throw new ArgumentNullException("fileTransferManager");
            }

            if (settingManager == null)
            {
                throw new ArgumentNullException("settingManager");
            }

            _fileTransferManager = fileTransferManager;
            _settingManager = settingManager;
        }

        /// <summary>
        /// Initiates the downloading of the graphics engine files
        /// to the customer
        /// </summary>
        [LantavoTraceEntryExit]
        public void InitiateGraphicsEngineUpload(Guid clientId, Guid? customId)
        {
            // Dots in the version are replaced by underscores, so version 3.1.2 gives
            // "GraphicsEngine3_1_2.zip". If the version is empty, the name is
            // "GraphicsEngine.zip".
            String pkgPath = String.Format(CultureInfo.InvariantCulture, _graphicsEngineArchiveFileName, RetrieveGraphicsEngineVersion().Replace(".", "_"));

            // prepend the server's data path
            pkgPath = Path.Combine(_settingManager.ServerDataDirectory, pkgPath);

            ILantavoFileInfo fileInfo = null;

            lock (_multipleArchiveCreationLock)
            {
                // The package is built only the first time it is needed for the current version.
                // After that, the existing file is reused.
                if (!File.Exists(pkgPath))
                {

                    // Prepare a new package, because the current one doesn't exist.
                    try
                    {
                        PrepareGraphicsEnginePackage(pkgPath);
                    }
                    catch
                    {
                        File.Delete(pkgPath);
                        throw;
                    }
                }

                fileInfo = new LantavoFileInfo(pkgPath);

                // A zero size is traced as an error. The empty file is removed so it gets rebuilt
                // on the next request, and no transfer is started.
                if (fileInfo.Size == 0)
                {
                    LantavoTracer.TraceError("Graphics file package {0} not created.", pkgPath);
                    File.Delete(pkgPath);
                    return;
                }
            }

            _fileTransferManager.InitiateFileInteraction(clientId, customId, LantavoInteractionCategory.GraphicsEngine, fileInfo, null, null);
        }

        /// <summary>
        /// Retrieves the the graphics engine version from a file list.
        /// If there is any problem, and empty string is returned.
        /// </summary>
        /// <returns>The graphics engine version of the xml.</returns>
        [LantavoTraceEntryExit]
        public String RetrieveGraphicsEngineVersion()
        {
            return RetrieveGraphicsEngineVersion(String.Empty);
        }

        /// <summary>
        /// Retrieves the the graphics engine version from a file list.
        /// </summary>
        /// <returns>The graphics engine version of the xml or the given fallback string, when the version could not be retrived.</returns>
        [LantavoTraceEntryExit]
        public static String RetrieveGraphicsEngineVersion(String fallback)
        {
            // Only a SerializationException is caught and turned into the fallback. Any other
            // exception, such as a missing file, still reaches the caller.
            var result = fallback;
            try
            {
                String xmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GraphicsEngineFiles.xml");

                XmlSerializer fileSaver = new XmlSerializer(typeof(LantavoFileList));

                var fileList = LantavoXmlManager.XmlToEntity<LantavoFileList>(xmlPath, fileSaver);

                // The version comes from the header of GraphicsEngineFiles.xml in the application
                // base directory.
                result = fileList.LantavoHeader.XmlFile.Version;
            }
            catch (SerializationException ex)
            {
                LantavoTracer.TraceException(ex);
                result = fallback;
            }
            return result;
        }

        /// <summary>
        /// Initializes the GraphicsEngineManager (e.g. clean up old packages, ...).
        /// </summary>
        [LantavoTraceEntryExit]
        public void Initialize()
        {
            // On startup, every package except the one for the current version is deleted.
            CleanupGraphicsEnginePackages();
        }



        /// <summary>
        /// Creates the graphics engine update package file
        /// </summary>
        /// <param name="targetFileName">Target file name (full path)</param>
        private static void PrepareGraphicsEnginePackage(String targetFileName)
        {
            String serverDir = AppDomain.CurrentDomain.BaseDirectory;
            String xmlListFileName = Path.Combine(serverDir, "GraphicsEngineFiles.xml");

            // The archive is built from the files listed in the same XML used for the version,
            // with paths relative to the server directory.
            LantavoFileListHelper.CreateArchiveFromFileListXml(targetFileName, xmlListFileName, serverDir, false);
        }

        private void CleanupGraphicsEnginePackages()
        {
            // Names are compared in lower case, so a difference only in letter case does not get
            // the current package deleted.
            String currentPackageName = String.Format(CultureInfo.InvariantCulture, _graphicsEngineArchiveFileName, RetrieveGraphicsEngineVersion().Replace(".", "_")).ToLowerInvariant();
            // The wildcard "GraphicsEngine*.zip" matches packages for every version, including the
            // current one, which the loop below skips.
            String allPackagesWildCard = String.Format(CultureInfo.InvariantCulture, _graphicsEngineArchiveFileName, "*");

            List<String> fileSystemEntries = new List<String>();

            try
            {
                // If enumeration fails, the error is traced and the list stays empty, so nothing
                // is deleted.
                fileSystemEntries.AddRange(Directory.EnumerateFiles(_settingManager.ServerDataDirectory, allPackagesWildCard));
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceError("Failed to enumerate graphics engine packages in {0} ({1})", _settingManager.ServerDataDirectory, ex.MessageAndType());
            }

            foreach (String path in fileSystemEntries)
            {
                String pathLowerInvariant = Path.GetFileName(path).ToLowerInvariant();
                // Each failed delete is traced on its own, and the loop carries on with the
                // remaining files.
                if (pathLowerInvariant != currentPackageName)
                {
                    try
                    {
                        File.Delete(path);
                        LantavoTracer.TraceInfo("Deleted obsolete graphics engine package {0}", pathLowerInvariant);
                    }
                    catch (Exception ex)
                    {
                        LantavoTracer.TraceError("Failed to delete obsolete graphics engine package {0} ({1})", path, ex.MessageAndType());
                    }
                }
            }
        }
    }
}
