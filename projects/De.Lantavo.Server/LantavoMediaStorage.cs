/*
 * Stores, deletes and lists media description files for a media group. Serialization is left to
 * the printer media manager that the module manager returns for that group. Store writes a deep
 * copy, with empty tag lists set to null, to the media's PhysicalPath, and Delete removes that
 * file. Both methods raise MediaInfoChanged only on success and turn failures into a traced false.
 * FetchAllMediaForPrinter reads each .xml file of one directory through ReadMediaFromFile, which
 * records the file's PhysicalPath on each result.
 */
namespace De.Lantavo.Server
{
    using De.DorraRo;
    using De.DorraRo.Model;
    using Printer;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Ninject;
    using Ninject.Injection;
    using Ninject.Planning.Targets;

    public class LantavoMediaStorage : ILantavoMediaStorage
    {
        private readonly ILantavoPrinterModuleManager _printerModuleManager;
        /// <summary>
        /// A default UTF8Encoding writes no byte order mark. It is used both to rebuild the bytes
        /// that are read and to write files.
        /// </summary>
        private readonly UTF8Encoding _encoding = new UTF8Encoding();

        [Inject]
        public LantavoMediaStorage(ILantavoPrinterModuleManager printerModuleManager)
        {
            if (printerModuleManager == null)
                throw new ArgumentNullException("printerModuleManager");

            _printerModuleManager = printerModuleManager;
        }

        public event EventHandler<EventArgs> MediaInfoChanged;

        private void OnMediaInfoChanged()
        {
            MediaInfoChanged.Raise(this, EventArgs.Empty);
        }

        [LantavoTraceEntryExit]
        public bool Store(LantavoMediaInfo mediaInfo, long mediaGroupId)
        {
            if (mediaInfo == null)
                throw new ArgumentNullException("mediaInfo");
            var success = false;
            try
            {
                // When a group has no media manager, the error is traced and Store returns false
                // without raising the event.
                var printerMediaManager = _printerModuleManager.GetPrinterMediaManager(mediaGroupId);
                if (printerMediaManager != null)
                {
                    var knownTypes = printerMediaManager.RetrieveKnownTypes();
                    // The clone is built with the manager's known types, so the caller's object,
                    // including its empty tag lists, stays unchanged.
                    var clonedMedia = mediaInfo.DeepClone(knownTypes);

                    // Empty tag collections become null on the clone only: here at media level,
                    // and below for each print mode of each colorant compatibility.
                    if (!clonedMedia.UserTags.Any())
                    {
                        clonedMedia.UserTags = null;
                    }
                    if (!clonedMedia.SystemTags.Any())
                    {
                        clonedMedia.SystemTags = null;
                    }

                    foreach (var mediaInfoVersion in clonedMedia.MediaInfoVersions)
                    {
                        foreach (var colorantCompatibility in mediaInfoVersion.MediaColorantCompatibilities)
                        {
                            foreach (var printMode in colorantCompatibility.PrintModes)
                            {
                                if (!printMode.UserTags.Any())
                                {
                                    printMode.UserTags = null;
                                }
                                if (!printMode.SystemTags.Any())
                                {
                                    printMode.SystemTags = null;
                                }
                            }
                        }
                    }

                    // The target file is the caller's PhysicalPath. If serialization yields an
                    // empty string, nothing is written, yet Store still reports success and raises
                    // the event.
                    WriteMediaToFile(mediaInfo.PhysicalPath, printerMediaManager, clonedMedia);
                    OnMediaInfoChanged();
                    success = true;
                }
                else
                {
                    LantavoTracer.TraceError("No printer media manager for media group {0}", mediaGroupId);
                }
            }
            catch (Exception ex)
            {
                // Any exception from cloning, serializing or writing is traced and turns into
                // false. A null mediaInfo still throws, because it is checked outside the try.
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
            return success;
        }

        [LantavoTraceEntryExit]
        public bool Delete(LantavoMediaInfo mediaInfo, long mediaGroupId)
        {
            if (mediaInfo == null)
                throw new ArgumentNullException("mediaInfo");
            var success = false;
            try
            {
                // File.Delete does not throw for a missing file, so deleting an absent file still
                // reports success and raises the event.
                File.Delete(mediaInfo.PhysicalPath);
                OnMediaInfoChanged();
                success = true;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex);
            }
            return success;
        }

        [LantavoTraceEntryExit]
        public IEnumerable<LantavoMediaInfo> FetchAllMediaForPrinter(string path, long mediaGroupId)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentException("String is invalid.", "path");

            var mediaInfos = new List<LantavoMediaInfo>();

            // Without a manager for the group, the error is traced and an empty list is returned.
            var printerMediaManager = _printerModuleManager.GetPrinterMediaManager(mediaGroupId);
            if (printerMediaManager != null)
            {
                // All files are listed (a pattern matches case-sensitively on other systems) and
                // the extension is checked without case below.
                var media = Directory.GetFiles(path, "*.*");
                // Only files directly in path are searched; subdirectories are not.
                foreach (var medium in media)
                {
                    var extension = Path.GetExtension(medium);
                    if (!string.IsNullOrEmpty(extension) && extension.ToUpperInvariant() == ".XML")
                    {
                        // Files the manager cannot deserialize come back as null and are skipped.
                        // File read errors are not caught here and abort the whole fetch.
                        var mediaInfo = ReadMediaFromFile(medium, printerMediaManager);
                        if (mediaInfo != null)
                        {
                            mediaInfos.Add(mediaInfo);
                        }
                    }
                }
            }
            else
            {
                LantavoTracer.TraceError("No printer media manager for media group {0}", mediaGroupId);
            }
            return mediaInfos;
        }

        [LantavoTraceEntryExit]
        public LantavoMediaInfo ReadMediaFromFile(string path, ILantavoPrinterMediaManager printerMediaManager)
        {
            // check args
            if (path == null)
                throw new ArgumentNullException("path");
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentException("String is invalid.", "path");
            if (printerMediaManager == null)
                throw new ArgumentNullException("printerMediaManager");
            LantavoMediaInfo mediaInfo = null;
            // ReadAllText decodes the file, honouring a byte order mark. The text is then
            // re-encoded so the manager always gets UTF-8 bytes without a mark.
            using (var stream = new MemoryStream(_encoding.GetBytes(File.ReadAllText(path))))
            {
                mediaInfo = ConstructMediaInfo(path, stream, printerMediaManager);
            }

            return mediaInfo;
        }

        public void WriteMediaToFile(string path, ILantavoPrinterMediaManager printerMediaManager, LantavoMediaInfo mediaInfo)
        {
            // check args
            if (path == null)
                throw new ArgumentNullException("path");
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentException("String is invalid.", "path");
            if (printerMediaManager == null)
                throw new ArgumentNullException("printerMediaManager");
            if (mediaInfo == null)
                throw new ArgumentNullException("mediaInfo");

            // serialize media info into string
            var serializedMediaInfo = printerMediaManager.SerializeMediaInfo(mediaInfo);

            // A null or empty serialization leaves any existing file untouched.
            if (!string.IsNullOrEmpty(serializedMediaInfo))
            {
                // write string to file
                File.WriteAllText(path, serializedMediaInfo, _encoding);
            }
        }

        private static LantavoMediaInfo ConstructMediaInfo(
            string path,
            MemoryStream stream,
            ILantavoPrinterMediaManager printerMediaManager)
        {
            LantavoMediaInfo mediaInfo = null;

            try
            {
                // Only an InvalidOperationException from deserialization is caught and traced,
                // giving null; other exceptions reach the caller.
                mediaInfo = printerMediaManager.DeserializeMediaInfo(stream);
                if (mediaInfo != null)
                {
                    // Records the source file, so the result can be passed back to Store or Delete
                    // and they act on that same file.
                    mediaInfo.PhysicalPath = path;
                }
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceExceptionMessageAndType(ex, "Construct MediaInfo from {0} failed!", path);
            }

            return mediaInfo;
        }
    }
}
