using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Gives the printer-specific modules: the media manager of a media group and the readers of printer definitions.
    /// </summary>
    public interface ILantavoPrinterModuleManager
    {
        /// <summary>
        /// Makes the media group of a printer (model or installed printer) known.
        /// </summary>
        void RegisterPrinter(LantavoPrinterInfo installedPrinter);

        /// <summary>
        /// Gives the media manager of a media group.
        /// </summary>
        ILantavoPrinterMediaManager GetPrinterMediaManager(long mediaGroupId);

        /// <summary>
        /// Reads a printer definition file with the reader module named in its header.
        /// </summary>
        LantavoPrinterInfo ReadPrinterInfo(string readerModuleName, string fileName);

        /// <summary>
        /// Releases the reader modules after printer definitions were read.
        /// </summary>
        void CleanupPrinterInfoReaders();
    }
}
