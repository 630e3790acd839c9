namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Carries the printer models that are available now.
    /// </summary>
    public class LantavoAvailablePrinterChangedEventArgs : EventArgs
    {
        public LantavoAvailablePrinterChangedEventArgs(IEnumerable<LantavoPrinterInfo> printerInfos)
        {
            this.PrinterInfos = printerInfos;
        }

        public IEnumerable<LantavoPrinterInfo> PrinterInfos { get; private set; }
    }
}
