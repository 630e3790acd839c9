namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Printer-specific state.
    /// </summary>
    [DataContract]
    public class LantavoPrinterSpecific
    {
        [DataMember]
        public LantavoPrinterStatePrinterSpecificOpenApi PrinterStatePrinterSpecificOpenApi { get; set; }
    }
}
