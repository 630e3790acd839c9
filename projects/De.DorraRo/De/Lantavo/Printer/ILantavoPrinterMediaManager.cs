using System;
using System.Collections.Generic;
using System.IO;
using De.DorraRo.Model;

namespace De.Lantavo.Printer
{
    /// <summary>
    /// Reads and writes the media files of one media group and resolves print mode paths in them.
    /// </summary>
    public interface ILantavoPrinterMediaManager
    {
        /// <summary>
        /// The extra types the media files of the group may hold.
        /// </summary>
        IEnumerable<Type> RetrieveKnownTypes();

        string SerializeMediaInfo(LantavoMediaInfo mediaInfo);

        LantavoMediaInfo DeserializeMediaInfo(Stream stream);

        /// <summary>
        /// Picks the print mode and print mode version of the active media version; a version id
        /// of -1 picks the newest version.
        /// </summary>
        LantavoMediaPrintModeVersionPath CreateMediaPrintModeVersionPath(LantavoMediaInfo media, int printModeId, int printModeVersionId);
    }
}
