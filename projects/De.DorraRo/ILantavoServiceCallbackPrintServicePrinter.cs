namespace De.DorraRo
{
    /// <summary>
    /// Printer change callbacks of the print service; add and update share
    /// LantavoPrinterChangedEventArgs, delete has its own args type.
    /// </summary>
    public interface ILantavoServiceCallbackPrintServicePrinter
    {
        /// <summary>
        /// Forwards calls to callbacks - For Printer changed event of PrintService
        /// </summary>
        void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e);

        /// <summary>
        /// Forwards calls to callbacks - For Printer changed event of PrintService
        /// </summary>
        void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e);

        /// <summary>
        /// Forwards calls to callbacks - For Printer changed event of PrintService
        /// </summary>
        void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e);

        /// <summary>
        /// Forwards the function call to the host printer
        /// </summary>
        void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e);

        /// <summary>
        /// Forwards the function call to the host processor
        /// </summary>
        void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e);
    }
}
