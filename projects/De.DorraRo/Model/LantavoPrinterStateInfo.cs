namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The live state a printer reports: bidi and printer state, feeders, media sizes, cartridges,
    /// exit trays, finishing devices and printer-specific data.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoPrinterStatePrinterSpecificOpenApi))]
    public class LantavoPrinterStateInfo
    {
        public LantavoPrinterStateInfo()
        {
            this.State = new LantavoPrinterStateBidi();
            this.BidiState = new LantavoBidiStateInfo();
            this.FinishingDevices = new LantavoFinishingDevices { Items = new ObservableCollection<LantavoFinishingDeviceBase>() };
        }

        [DataMember]
        public LantavoPrinterStateBidi State { get; set; }

        [DataMember]
        public LantavoBidiStateInfo BidiState { get; set; }

        [DataMember]
        public LantavoHardwareProductInfo ProductInfo { get; set; }

        [DataMember]
        public LantavoFirmwareInfo Firmware { get; set; }

        [DataMember]
        public LantavoPrintHeads PrintHeads { get; set; }

        [DataMember]
        public LantavoMediaSizeList MediaSizes { get; set; }

        [DataMember]
        public ObservableCollection<LantavoFeeder> Feeders { get; set; }

        [DataMember]
        public ObservableCollection<LantavoColorantCartridge> ColorantCartridges { get; set; }

        [DataMember]
        public ObservableCollection<LantavoExtraCartridge> ExtraCartridges { get; set; }

        [DataMember]
        public ObservableCollection<LantavoWasteCartridge> WasteCartridges { get; set; }

        [DataMember]
        public ObservableCollection<LantavoExitTray> ExitTray { get; set; }

        [DataMember]
        public LantavoFinishingDevices FinishingDevices { get; set; }

        [DataMember]
        public LantavoPrinterSpecific PrinterSpecific { get; set; }

        /// <summary>
        /// The first folder among the finishing devices, null when there is none.
        /// </summary>
        public LantavoFolder Folder
        {
            get { return this.FinishingDevices?.Items?.OfType<LantavoFolder>().FirstOrDefault(); }
        }

        /// <summary>
        /// What differs between this state and <paramref name="other"/>.
        /// </summary>
        public LantavoTargetChangeTypes ChangesBetweenPrinterStates(LantavoPrinterStateInfo other)
        {
            var changes = LantavoTargetChangeTypes.None;
            if (other == null)
            {
                return changes;
            }

            if (this.State?.Errors != other.State?.Errors)
            {
                changes |= LantavoTargetChangeTypes.PrinterErrorChanged;
            }

            if (this.State?.Warnings != other.State?.Warnings || this.State?.Activities != other.State?.Activities)
            {
                changes |= LantavoTargetChangeTypes.PrinterStatusChanged;
            }

            if (this.BidiState?.State != other.BidiState?.State)
            {
                changes |= LantavoTargetChangeTypes.BidiStateChanged;
            }

            if (this.ProductInfo?.SerialNumber != other.ProductInfo?.SerialNumber || this.Firmware?.Version != other.Firmware?.Version)
            {
                changes |= LantavoTargetChangeTypes.PrinterInformationChanged;
            }

            if (!(this.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi?.SupportedScannerIds ?? new Collection<long>()).SequenceEqual(other.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi?.SupportedScannerIds ?? new Collection<long>()))
            {
                changes |= LantavoTargetChangeTypes.ScannerData;
            }

            return changes;
        }

        /// <summary>
        /// Takes over the state of <paramref name="other"/>. The state and bidi objects are kept
        /// (their values are copied), so subscribers to their changes stay attached; the other
        /// parts are taken over where <paramref name="other"/> has them.
        /// </summary>
        public void Merge(LantavoPrinterStateInfo other, LantavoUpdateMode updateMode)
        {
            if (other == null || updateMode == LantavoUpdateMode.ReadOnly)
            {
                return;
            }

            if (other.State != null)
            {
                this.State = this.State ?? new LantavoPrinterStateBidi();
                this.State.Errors = other.State.Errors;
                this.State.Warnings = other.State.Warnings;
                this.State.Activities = other.State.Activities;
            }

            if (other.BidiState != null)
            {
                this.BidiState = this.BidiState ?? new LantavoBidiStateInfo();
                this.BidiState.State = other.BidiState.State;
            }

            this.ProductInfo = other.ProductInfo ?? this.ProductInfo;
            this.Firmware = other.Firmware ?? this.Firmware;
            this.PrintHeads = other.PrintHeads ?? this.PrintHeads;
            this.MediaSizes = other.MediaSizes ?? this.MediaSizes;
            this.Feeders = other.Feeders ?? this.Feeders;
            this.ColorantCartridges = other.ColorantCartridges ?? this.ColorantCartridges;
            this.ExtraCartridges = other.ExtraCartridges ?? this.ExtraCartridges;
            this.WasteCartridges = other.WasteCartridges ?? this.WasteCartridges;
            this.ExitTray = other.ExitTray ?? this.ExitTray;
            this.FinishingDevices = other.FinishingDevices ?? this.FinishingDevices;
            this.PrinterSpecific = other.PrinterSpecific ?? this.PrinterSpecific;
        }

        /// <summary>
        /// Clears the live state (no errors, warnings or activities, bidi state unknown), keeping
        /// the objects that subscribers are attached to.
        /// </summary>
        public void ResetContent(LantavoUpdateMode updateMode)
        {
            if (updateMode == LantavoUpdateMode.ReadOnly)
            {
                return;
            }

            this.Merge(new LantavoPrinterStateInfo(), updateMode);
        }

        /// <summary>
        /// A copy that shares no object with this state.
        /// </summary>
        public LantavoPrinterStateInfo DeepClone()
        {
            return LantavoDataContractCloner.Clone(this);
        }
    }
}
