/*
 * Declares persistence for media info per media group: fetching all media for a printer path,
 * storing and deleting with a bool result, reading and writing a media file through a printer
 * media manager, and an event for changes.
 */
using De.DorraRo.Model;
using De.Lantavo.Printer;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoMediaStorage
    {
        event EventHandler<EventArgs> MediaInfoChanged;

        IEnumerable<LantavoMediaInfo> FetchAllMediaForPrinter(string path, long mediaGroupId);

        bool Store(LantavoMediaInfo mediaInfo, long mediaGroupId);

        bool Delete(LantavoMediaInfo mediaInfo, long mediaGroupId);


        LantavoMediaInfo ReadMediaFromFile(string path, ILantavoPrinterMediaManager printerMediaManager);

        void WriteMediaToFile(string path, ILantavoPrinterMediaManager printerMediaManager, LantavoMediaInfo mediaInfo);
    }
}
