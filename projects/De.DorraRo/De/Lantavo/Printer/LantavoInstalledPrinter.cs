namespace De.Lantavo.Printer
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.DorraRo.Model;

    /// <summary>
    /// A printer installed at the server: a printer model with its settings, the print service
    /// that drives it and the media it uses by default.
    /// </summary>
    [DataContract]
    public class LantavoInstalledPrinter : LantavoPrinterInfo, ILantavoTarget
    {
        public LantavoInstalledPrinter()
        {
            this.ExitTrayConfiguration = new LantavoExitTrayConfiguration();
            this.Connections = new Collection<LantavoConnectionBase>();
        }

        /// <summary>
        /// The connections the printer can be reached by.
        /// </summary>
        [DataMember]
        public Collection<LantavoConnectionBase> Connections { get; set; }

        [DataMember]
        public Guid PrintServiceId { get; set; }

        [DataMember]
        public bool IsGuestPrinter { get; set; }

        [DataMember]
        public bool IsMetric { get; set; }

        [DataMember]
        public long DefaultColorMediaId { get; set; }

        [DataMember]
        public long DefaultMonoMediaId { get; set; }

        [DataMember]
        public LantavoMediaTypeSlots MediaTypeSlots { get; set; }

        [DataMember]
        public LantavoExitTrayConfiguration ExitTrayConfiguration { get; set; }

        /// <summary>
        /// The edges of the sheet the printer cannot print on (mm); null when the printer reports none.
        /// </summary>
        [DataMember]
        public LantavoMargin HardwareMargin { get; set; }

        /// <summary>
        /// How jobs are placed on the media of this printer (anchor roll, auto rotation, wastage).
        /// </summary>
        [DataMember]
        public LantavoPlacement Placement { get; set; }

        /// <summary>
        /// The margin of the given type: the hardware margin for the printable-area types, no margin
        /// for the sheet (paper edge) types.
        /// </summary>
        public override LantavoMargin PrinterMargin(LantavoMarginType marginType)
        {
            switch (marginType)
            {
                case LantavoMarginType.Hardware:
                case LantavoMarginType.PrintMargin:
                case LantavoMarginType.Printable:
                    return this.HardwareMargin ?? new LantavoMargin();
                default:
                    return new LantavoMargin();
            }
        }

        /// <summary>
        /// <see cref="PrinterMargin"/> as a border.
        /// </summary>
        public LantavoMillimeterBorder PrinterMillimeterBorder(LantavoMarginType marginType)
        {
            var margin = this.PrinterMargin(marginType);
            return new LantavoMillimeterBorder(margin.Top, margin.Left, margin.Bottom, margin.Right);
        }

        /// <summary>
        /// The media type slots the printer offers, null without slots.
        /// </summary>
        public IEnumerable<LantavoMediaTypeSlot> AvailableMediaTypeSlots
        {
            get { return this.MediaTypeSlots?.Entry; }
        }

        /// <summary>
        /// The media sizes the installed feeders of the type can take (all types for
        /// <see cref="LantavoFeederType.None"/>); only the size with the id when it is not negative.
        /// </summary>
        public IEnumerable<LantavoMillimeterSizePlain> GetPossibleSizes(LantavoFeederType feederType, int mediaSizeId)
        {
            var feeders = this.GetInstalledFeeders(feederType).ToList();
            return (this.PrinterStateInfo?.MediaSizes?.MediaSizes ?? Enumerable.Empty<LantavoMediaSize>())
                .Where(x => (mediaSizeId < 0 || x.Id == mediaSizeId)
                            && feeders.Any(f => x.ExcludedFeeders == null || !x.ExcludedFeeders.Contains(f.Index)))
                .Select(x => new LantavoMillimeterSizePlain(x.X, x.Y) { Id = x.Id, DisplayName = x.DisplayName })
                .ToList();
        }

        /// <summary>
        /// The sizes loaded in the installed feeders of the type, of the media with the id (any media
        /// when null); only the size with the id when it is not negative.
        /// </summary>
        public IEnumerable<LantavoMillimeterSizePlain> GetAvailableSizes(string mediaId, LantavoFeederType feederType, int mediaSizeId)
        {
            var mediaSizes = this.PrinterStateInfo?.MediaSizes?.MediaSizes ?? Enumerable.Empty<LantavoMediaSize>();
            return this.GetInstalledFeeders(feederType)
                .Select(x => x.LoadedMedia)
                .Where(x => x?.MediaSize != null
                            && (mediaId == null || x.MediaIdBidi?.MediaId == mediaId)
                            && (mediaSizeId < 0 || x.MediaSize.Id == mediaSizeId))
                .Select(x => new LantavoMillimeterSizePlain(x.MediaSize.X, x.MediaSize.Y)
                {
                    Id = x.MediaSize.Id,
                    DisplayName = mediaSizes.FirstOrDefault(m => m.Id == x.MediaSize.Id)?.DisplayName
                })
                .ToList();
        }

        /// <summary>
        /// The loaded sizes (<see cref="GetAvailableSizes"/>), or the possible ones when none is loaded.
        /// </summary>
        public IEnumerable<LantavoMillimeterSizePlain> GetSizes(string mediaId, LantavoFeederType feederType, int mediaSizeId)
        {
            var sizes = this.GetAvailableSizes(mediaId, feederType, mediaSizeId);
            return sizes.Any() ? sizes : this.GetPossibleSizes(feederType, mediaSizeId);
        }

        /// <summary>
        /// The widest size loaded with the media in any feeder; the printer's maximum size when none is loaded.
        /// </summary>
        public LantavoMillimeterSizePlain GetMaximumSize(string mediaId)
        {
            return this.GetAvailableSizes(mediaId, LantavoFeederType.None, -1).OrderByDescending(x => x.Width).FirstOrDefault()
                   ?? new LantavoMillimeterSizePlain(this.MaximumSize?.X ?? 0, this.MaximumSize?.Y ?? 0);
        }

        private IEnumerable<LantavoFeeder> GetInstalledFeeders(LantavoFeederType feederType)
        {
            return (this.PrinterStateInfo?.Feeders ?? Enumerable.Empty<LantavoFeeder>())
                .Where(x => (x.Installed == null || x.Installed.Installed) && (feederType == LantavoFeederType.None || x.Type == feederType));
        }

        /// <summary>
        /// The locations of the installed exit trays.
        /// </summary>
        public LantavoExitTrayLocation GetAvailableExitTrayLocations()
        {
            var result = LantavoExitTrayLocation.None;
            foreach (var exitTray in this.PrinterStateInfo?.ExitTray ?? Enumerable.Empty<LantavoExitTray>())
            {
                if (exitTray.Installed == null || exitTray.Installed.Installed)
                {
                    result |= exitTray.Location;
                }
            }

            return result;
        }

        /// <summary>
        /// What differs between this printer and <paramref name="other"/> (name, role, availability, state).
        /// </summary>
        public LantavoTargetChangeTypes ChangesBetweenPrinters(LantavoInstalledPrinter other)
        {
            var changes = LantavoTargetChangeTypes.None;
            if (other == null)
            {
                return changes;
            }

            if (this.DisplayName != other.DisplayName)
            {
                changes |= LantavoTargetChangeTypes.DisplayNameChanged;
            }

            if (this.IsHostPrinter != other.IsHostPrinter)
            {
                changes |= LantavoTargetChangeTypes.HostPrinter;
            }

            if (this.IsAvailable != other.IsAvailable)
            {
                changes |= LantavoTargetChangeTypes.Availability;
            }

            if (this.PrinterStateInfo != null)
            {
                changes |= this.PrinterStateInfo.ChangesBetweenPrinterStates(other.PrinterStateInfo);
            }

            return changes;
        }

        /// <summary>
        /// Takes over the properties of <paramref name="other"/> when it is an installed printer.
        /// </summary>
        public void CopyPropertiesFrom(ILantavoTarget other)
        {
            var source = other as LantavoInstalledPrinter;
            if (source == null)
            {
                return;
            }

            this.Id = source.Id;
            this.DisplayName = source.DisplayName;
            this.Timestamp = source.Timestamp;
            this.Template = source.Template;
            this.PrinterDescription = source.PrinterDescription;
            this.PrinterStateInfo = source.PrinterStateInfo;
            this.MaximumSize = source.MaximumSize;
            this.MinimumSize = source.MinimumSize;
            this.GffSetup = source.GffSetup;
            this.GffSetupEx = source.GffSetupEx;
            this.IsHostPrinter = source.IsHostPrinter;
            this.IsAvailable = source.IsAvailable;
            this.IsPaused = source.IsPaused;
            this.IsInConfiguration = source.IsInConfiguration;
            this.PrintServiceId = source.PrintServiceId;
            this.IsGuestPrinter = source.IsGuestPrinter;
            this.IsMetric = source.IsMetric;
            this.DefaultColorMediaId = source.DefaultColorMediaId;
            this.DefaultMonoMediaId = source.DefaultMonoMediaId;
            this.MediaTypeSlots = source.MediaTypeSlots;
            this.ExitTrayConfiguration = source.ExitTrayConfiguration;
            this.PossibleMonochromePlaneColorants = source.PossibleMonochromePlaneColorants;
            this.Placement = source.Placement;
        }

        /// <summary>
        /// A copy that shares no object with this printer.
        /// </summary>
        public new LantavoInstalledPrinter DeepClone()
        {
            return (LantavoInstalledPrinter)base.DeepClone();
        }
    }
}
