using De.DorraRo;
using De.DorraRo.Model;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoAccountingLogManager
    {
        /// <summary>
        /// 'true' once the manager has been initialized and processing can be done.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Maps each client type to the sender name written into accounting records.
        /// </summary>
        Dictionary<LantavoClientTypes, string> SenderNames { get; }

        void Initialize();
        /// <summary>
        /// First and main method to retrieve the in single files splitted accounting messages from server
        /// from one day, which is combined using a zip archive.
        /// </summary>
        /// <param name="startDate">this is the definition for the accounting data to be for 'one day'</param>
        string RetrieveRawLogFileArchive(DateTime startDate);
        /// <summary>
        /// Source for the archiv - like "2016-12-15.zip".
        /// </summary>
        string AccountingArchiveName(DateTime creationDate);
        /// <summary>
        /// Source for Accouting-File - like "2016-12-15_13_58_59_293_125".
        /// </summary>
        string AccountingFileNameWithoutExtension(DateTime creationDate);
        /// <summary>
        /// Scans the given job item for accounting data.
        /// </summary>
        void DoScanAccounting(LantavoJobItem jobItem);
        /// <summary>
        /// Reads the raw files, extracts them and combines the tiers in memory.
        /// </summary>
        IEnumerable<LantavoAccountingTierInfo> RetrieveAccountingTierInfo(DateTime startTime, IEnumerable<LantavoAccountingTierEntry> tiers);
    }
}
