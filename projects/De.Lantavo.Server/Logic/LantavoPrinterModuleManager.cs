using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using De.Lantavo.Printer.Media;
using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Keeps one printer-specific media manager per media group and one reader per reader module. The printers
    /// read and write their media files and definitions in the common printer-specific form.
    /// </summary>
    public sealed class LantavoPrinterModuleManager : ILantavoPrinterModuleManager
    {
        #region ***** PrivateMembers  ****************************************************
        private readonly ConcurrentDictionary<long, ILantavoPrinterMediaManager> _mediaManagers = new ConcurrentDictionary<long, ILantavoPrinterMediaManager>();
        private readonly ConcurrentDictionary<string, XmlSerializer> _printerInfoReaders = new ConcurrentDictionary<string, XmlSerializer>(StringComparer.OrdinalIgnoreCase);
        #endregion ***** PrivateMembers  ************************************************

        #region ***** Public Methods  ****************************************************

        /// <summary>
        /// Makes the media group of a printer (model or installed printer) known.
        /// </summary>
        public void RegisterPrinter(LantavoPrinterInfo installedPrinter)
        {
            if (installedPrinter == null) throw new ArgumentNullException("installedPrinter");

            if (installedPrinter.Template != null)
            {
                this.GetPrinterMediaManager(installedPrinter.Template.MediaGroupId);
                LantavoTracer.TraceInfo("Printer '{0}' registered with media group {1}.", installedPrinter.DisplayName, installedPrinter.Template.MediaGroupId);
            }
        }

        /// <summary>
        /// Gives the media manager of a media group; it is made when the group is first asked for.
        /// </summary>
        public ILantavoPrinterMediaManager GetPrinterMediaManager(long mediaGroupId)
        {
            return this._mediaManagers.GetOrAdd(mediaGroupId, id => new LantavoPrinterSpecificsMedia());
        }

        /// <summary>
        /// Reads a printer definition file with the reader of the named module; a reader reads the printer
        /// definition with its printer-specific state.
        /// </summary>
        public LantavoPrinterInfo ReadPrinterInfo(string readerModuleName, string fileName)
        {
            if (string.IsNullOrEmpty(readerModuleName)) throw new ArgumentNullException("readerModuleName");

            var serializer = this._printerInfoReaders.GetOrAdd(readerModuleName, name => new XmlSerializer(typeof(LantavoPrinterInfo), new[] { typeof(LantavoPrinterStatePrinterSpecificOpenApi) }));
            return LantavoXmlManager.XmlToEntity<LantavoPrinterInfo>(fileName, serializer);
        }

        /// <summary>
        /// Releases the readers of the reader modules.
        /// </summary>
        public void CleanupPrinterInfoReaders()
        {
            this._printerInfoReaders.Clear();
        }

        #endregion ***** Public Methods  ************************************************
    }
}
