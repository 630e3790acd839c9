using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Printer.Media
{
    /// <summary>
    /// Implements printer specific class to read and write media file on printer
    /// </summary>
    public class LantavoPrinterSpecificsMedia : MarshalByRefObject, ILantavoPrinterMediaManager
    {
        private XmlSerializer _serializer;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrinterSpecificsMedia"/> class. 
        /// </summary>
        public LantavoPrinterSpecificsMedia()
        {
            // The serializer is built once and reused for every deserialization. Types returned by
            // RetrieveKnownTypes are added as extra types, and that collection is empty here.
            _serializer = new XmlSerializer(typeof(LantavoMediaInfo), RetrieveKnownTypes().ToArray());
        }

        /// <summary>
        /// Retrieves known types of printer specifics assembly
        /// </summary>
        /// <returns>A collection contains known types of printer specifics assembly</returns>
        public IEnumerable<Type> RetrieveKnownTypes()
        {
            return new List<Type>();
        }

        /// <summary>
        /// Serializes the media info object to an XML string 
        /// </summary>
        /// <param name="mediaInfo">The media info instance.</param>
        /// <returns>
        /// XML as string
        /// </returns>
        [LantavoTraceEntryExit]
        public string SerializeMediaInfo(LantavoMediaInfo mediaInfo)
        {
            return LantavoXmlManager.EntityToXml(mediaInfo);
        }

        /// <summary>
        /// Deserializes the media info objects from an XML stream.
        /// </summary>
        /// <param name="stream">The xml stream</param>
        /// <returns>
        /// The deserialized media info object 
        /// </returns>
        [LantavoTraceEntryExit]
        public LantavoMediaInfo DeserializeMediaInfo(Stream stream)
        {
            return LantavoXmlManager.XmlToEntity<LantavoMediaInfo>(stream, _serializer);
        }

        /// <summary>
        /// Parses the media by media info path and the media reference.
        /// </summary>
        /// <param name="mediaInfoPath">The instance of 'LantavoMediaInfoPath'.</param>
        /// <param name="resourcePath">resource path</param>
        /// <returns>Printer specific parameters as xml data in string format</returns>
        [LantavoTraceEntryExit]
        public string ParseMedia(LantavoMediaPrintModeVersionPath mediaInfoPath, string resourcePath)
        {
            if (mediaInfoPath == null)
            {
                throw new ArgumentNullException("mediaInfoPath");
            }

            return mediaInfoPath.PrintModeVersion.PrinterParams;
        }

        /// <summary>
        /// Creates the media print mode version path.
        /// </summary>
        /// <param name="media">The 'LantavoMediaInfo' instance</param>
        /// <param name="printModeId">The print mode id</param>
        /// <param name="printModeVersionId">The print mode version id.</param>
        /// <returns>An instance of 'LantavoMediaInfoPath'</returns>
        [LantavoTraceEntryExit]
        public LantavoMediaPrintModeVersionPath CreateMediaPrintModeVersionPath(LantavoMediaInfo media, int printModeId, int printModeVersionId)
        {
            if (media == null)
            {
                throw new ArgumentNullException("media");
            }

            var result = new LantavoMediaPrintModeVersionPath();
            result.MediaId = media.MediaId;

            // The path is always built from the active media version, never from another version.
            var mediaVersion = media.ActiveMediaInfoVersion();

            // The result holds trimmed clones, so it carries only the chosen compatibility, mode
            // and version and not the whole media tree.
            result.MediaInfoVersion = mediaVersion.CloneWithoutColorantCompatibilities();

            // Only the first colorant compatibility is searched for print modes. This call is
            // outside the try blocks, so an empty list throws without the diagnostic logging.
            var colorantCompatibility = mediaVersion.MediaColorantCompatibilities.First();
            result.MediaColorantCompatibility = colorantCompatibility.CloneWithoutColorantPrintModes();

            try
            {
                // Single throws InvalidOperationException when no print mode or more than one
                // print mode has the id. The handler below lists the modes that were available and
                // then rethrows.
                var printMode = colorantCompatibility.PrintModes.Single(x => x.Id == printModeId);
                result.PrintMode = printMode.CloneWithoutColorantPrintModes();

                try
                {
                    // A version id of -1 picks the version with the highest Id. First throws
                    // InvalidOperationException when there are no versions, and Single throws when
                    // no version or more than one version has the id.
                    var printModeVersion = printModeVersionId == -1
                                               ? printMode.PrintModeVersions.OrderByDescending(current => current.Id).First()
                                               : printMode.PrintModeVersions.Single(x => x.Id == printModeVersionId);
                    result.PrintModeVersion = printModeVersion.Clone();
                }
                catch (InvalidOperationException ex)
                {
                    LantavoTracer.TraceException(ex);
                    LantavoTracer.TraceDebug("Can't find PrintModeVersion. printModeVersionId is set to {0}", printModeVersionId);
                    foreach (var printModeVersion in printMode.PrintModeVersions)
                    {
                        LantavoTracer.TraceInfo("PrintModeVersion: {0}", printModeVersion.ToString());
                    }

                    // The rethrown exception also reaches the outer handler, so a missing version
                    // logs both the available versions and the available print modes.
                    throw;
                }
            }
            catch (InvalidOperationException ex)
            {
                LantavoTracer.TraceException(ex);
                LantavoTracer.TraceDebug("Can't find PrintMode. printModeId is set to {0}", printModeId);
                foreach (var printMode in colorantCompatibility.PrintModes)
                {
                    LantavoTracer.TraceInfo("PrintMode: {0}", printMode.ToString());
                }

                throw;
            }

            return result;
        }

        public override object InitializeLifetimeService()
        {
            // Returning null gives the remoting object no lease, so it stays reachable for as long
            // as its application domain lives.
            return null;
        }
    }
}
