namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// A printer model as the printer definitions describe it, with its live state.
    /// </summary>
    [DataContract]
    [KnownType(typeof(De.Lantavo.Printer.LantavoInstalledPrinter))]
    public class LantavoPrinterInfo
    {
        public LantavoPrinterInfo()
        {
            this.PrinterStateInfo = new LantavoPrinterStateInfo();
            this.Placement = new LantavoPlacement();
        }

        [DataMember]
        public long Id { get; set; }

        /// <summary>
        /// The header of the printer definition file (version of the definition).
        /// </summary>
        [DataMember]
        public LantavoHeader LantavoHeader { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public DateTime Timestamp { get; set; }

        [DataMember]
        public LantavoPrinterInfoTemplate Template { get; set; }

        [DataMember]
        public LantavoPrinterDescription PrinterDescription { get; set; }

        [DataMember]
        public LantavoPrinterStateInfo PrinterStateInfo { get; set; }

        [DataMember]
        public LantavoSizeTupleBidi MaximumSize { get; set; }

        [DataMember]
        public LantavoSizeTupleBidi MinimumSize { get; set; }

        /// <summary>
        /// The colorants the printer can print a monochrome plane with.
        /// </summary>
        [DataMember]
        public Collection<LantavoColorantColor> PossibleMonochromePlaneColorants { get; set; }

        [DataMember]
        public string GffSetup { get; set; }

        [DataMember]
        public string GffSetupEx { get; set; }

        [DataMember]
        public bool IsHostPrinter { get; set; }

        [DataMember]
        public bool IsAvailable { get; set; }

        [DataMember]
        public bool IsPaused { get; set; }

        [DataMember]
        public bool IsInConfiguration { get; set; }

        /// <summary>
        /// How the printer is reached for printing.
        /// </summary>
        [DataMember]
        public LantavoConnectionBase ActiveConnection { get; set; }

        /// <summary>
        /// How jobs are placed on the media of the printer (maximum wastage).
        /// </summary>
        [DataMember]
        public LantavoPlacement Placement { get; set; }

        /// <summary>
        /// The margin of the given type; a printer model without margins has none.
        /// </summary>
        public virtual LantavoMargin PrinterMargin(LantavoMarginType marginType)
        {
            return new LantavoMargin();
        }

        /// <summary>
        /// A new installed printer made from a copy of this printer model.
        /// </summary>
        public De.Lantavo.Printer.LantavoInstalledPrinter ToInstalledPrinter()
        {
            var model = LantavoDataContractCloner.Clone(this);
            model.PrinterStateInfo = model.PrinterStateInfo ?? new LantavoPrinterStateInfo();
            model.PrinterStateInfo.PrinterSpecific = model.PrinterStateInfo.PrinterSpecific ?? new LantavoPrinterSpecific();
            return new De.Lantavo.Printer.LantavoInstalledPrinter
            {
                Id = model.Id,
                LantavoHeader = model.LantavoHeader,
                DisplayName = model.DisplayName,
                Timestamp = model.Timestamp,
                Template = model.Template,
                PrinterDescription = model.PrinterDescription,
                PrinterStateInfo = model.PrinterStateInfo,
                MaximumSize = model.MaximumSize,
                MinimumSize = model.MinimumSize,
                PossibleMonochromePlaneColorants = model.PossibleMonochromePlaneColorants,
                GffSetup = model.GffSetup,
                GffSetupEx = model.GffSetupEx,
                IsHostPrinter = model.IsHostPrinter,
                IsAvailable = model.IsAvailable,
                IsPaused = model.IsPaused,
                IsInConfiguration = model.IsInConfiguration,
                ActiveConnection = model.ActiveConnection,
                Placement = model.Placement ?? new LantavoPlacement()
            };
        }

        /// <summary>
        /// A copy that shares no object with this printer.
        /// </summary>
        public virtual LantavoPrinterInfo DeepClone()
        {
            return LantavoDataContractCloner.Clone(this);
        }
    }
}
