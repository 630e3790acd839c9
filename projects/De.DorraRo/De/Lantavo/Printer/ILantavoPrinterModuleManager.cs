using De.DorraRo.Model;

namespace De.Lantavo.Printer
{
    /// <summary>
    /// Knows the printer modules: the media manager of each media group and the readers of
    /// printer definitions.
    /// </summary>
    public interface ILantavoPrinterModuleManager
    {
        ILantavoPrinterMediaManager GetPrinterMediaManager(long mediaGroupId);

        /// <summary>
        /// Makes the module of an installed printer known, so that its media group is served.
        /// </summary>
        void RegisterPrinter(LantavoInstalledPrinter installedPrinter);

        /// <summary>
        /// Reads a printer definition file with the named reader module.
        /// </summary>
        LantavoPrinterInfo ReadPrinterInfo(string readerModuleName, string file);

        /// <summary>
        /// Releases the reader modules loaded for reading printer definitions.
        /// </summary>
        void CleanupPrinterInfoReaders();
    }
}
