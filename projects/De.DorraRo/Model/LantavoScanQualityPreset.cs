using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A named scan quality: the scanner's own setting, the filter chains and the colour modes it
    /// is offered for.
    /// </summary>
    [DataContract]
    public class LantavoScanQualityPreset : LantavoListEntry
    {
        private LantavoScanQualityPresetIconKey _iconKey;
        private LantavoColorMode _blackAndWhiteOrGrayMode = LantavoColorMode.Gray;
        private bool _blackAndWhiteOrGrayActive;
        private bool _colorActive;
        private int _scannerId = -1;
        private LantavoScannerSpecificSetting _scannerSetting = new LantavoScannerSpecificSetting();
        private LantavoFilterChain _filterChainMono = new LantavoFilterChain();
        private LantavoFilterChain _filterChainColor = new LantavoFilterChain();

        [DataMember]
        public LantavoScanQualityPresetIconKey IconKey
        {
            get { return this._iconKey; }
            set { this.SetField(ref this._iconKey, value); }
        }

        /// <summary>
        /// The colour mode (black-and-white or grey) of mono scans with this preset.
        /// </summary>
        [DataMember]
        public LantavoColorMode BlackAndWhiteOrGrayMode
        {
            get { return this._blackAndWhiteOrGrayMode; }
            set { this.SetField(ref this._blackAndWhiteOrGrayMode, value); }
        }

        /// <summary>
        /// Whether the preset is offered for mono scans.
        /// </summary>
        [DataMember]
        public bool BlackAndWhiteOrGrayActive
        {
            get { return this._blackAndWhiteOrGrayActive; }
            set { this.SetField(ref this._blackAndWhiteOrGrayActive, value); }
        }

        /// <summary>
        /// Whether the preset is offered for colour scans.
        /// </summary>
        [DataMember]
        public bool ColorActive
        {
            get { return this._colorActive; }
            set { this.SetField(ref this._colorActive, value); }
        }

        /// <summary>
        /// The scanner the preset is made for, -1 for every scanner.
        /// </summary>
        [DataMember]
        public int ScannerId
        {
            get { return this._scannerId; }
            set { this.SetField(ref this._scannerId, value); }
        }

        [DataMember]
        public LantavoScannerSpecificSetting ScannerSetting
        {
            get { return this._scannerSetting; }
            set { this.SetField(ref this._scannerSetting, value); }
        }

        [DataMember]
        public LantavoFilterChain FilterChainMono
        {
            get { return this._filterChainMono; }
            set { this.SetField(ref this._filterChainMono, value); }
        }

        [DataMember]
        public LantavoFilterChain FilterChainColor
        {
            get { return this._filterChainColor; }
            set { this.SetField(ref this._filterChainColor, value); }
        }

        /// <summary>
        /// Writes the filter chains of the preset into a scan setting as copies.
        /// </summary>
        public void ApplySettingTo(LantavoScanSetting scanSetting)
        {
            if (scanSetting == null)
                throw new ArgumentNullException(nameof(scanSetting));
            scanSetting.FilterChainMono = LantavoDataContractCloner.Clone(this.FilterChainMono).CreateFilters();
            scanSetting.FilterChainColor = LantavoDataContractCloner.Clone(this.FilterChainColor).CreateFilters();
        }

        /// <summary>
        /// Creates an unnamed preset from the scan setting of a job file (copies), offered for the file's colour mode
        /// and scanner.
        /// </summary>
        public static LantavoScanQualityPreset ExtractScanQualityPreset(LantavoJobFile jobFile)
        {
            var scanSetting = jobFile?.ScanSetting;
            if (scanSetting == null)
                throw new ArgumentNullException(nameof(jobFile));
            var isColor = scanSetting.ColorMode == LantavoColorMode.Rgb;
            return new LantavoScanQualityPreset
            {
                ColorActive = isColor,
                BlackAndWhiteOrGrayActive = !isColor,
                BlackAndWhiteOrGrayMode = isColor ? LantavoColorMode.Gray : scanSetting.ColorMode,
                ScannerId = scanSetting.ScannerId,
                ScannerSetting = LantavoDataContractCloner.Clone(scanSetting.ScannerSettingMonochrome) ?? new LantavoScannerSpecificSetting(),
                FilterChainMono = (LantavoDataContractCloner.Clone(scanSetting.FilterChainMono) ?? new LantavoFilterChain()).CreateFilters(),
                FilterChainColor = (LantavoDataContractCloner.Clone(scanSetting.FilterChainColor) ?? new LantavoFilterChain()).CreateFilters()
            };
        }

        /// <summary>
        /// True when the preset describes the given scan setting: offered for its colour mode and scanner, with the
        /// same filters (ids are not compared) and, for mono scans, the same scanner options.
        /// </summary>
        public bool IsFitting(LantavoScanSetting scanSetting)
        {
            if (scanSetting == null || (this.ScannerId != -1 && this.ScannerId != scanSetting.ScannerId))
                return false;
            if (scanSetting.ColorMode == LantavoColorMode.Rgb)
                return this.ColorActive && this.FilterChainColor.ContentEquals(scanSetting.FilterChainColor);
            return this.BlackAndWhiteOrGrayActive && this.BlackAndWhiteOrGrayMode == scanSetting.ColorMode
                && this.FilterChainMono.ContentEquals(scanSetting.FilterChainMono)
                && LantavoDataContractCloner.ToXml(this.ScannerSetting) == LantavoDataContractCloner.ToXml(scanSetting.ScannerSettingMonochrome);
        }

        /// <summary>
        /// Copies the entry; settings and filter chains of another scan quality preset are copied,
        /// not shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var preset = other as LantavoScanQualityPreset;
            if (preset != null)
            {
                this.IconKey = preset.IconKey;
                this.BlackAndWhiteOrGrayMode = preset.BlackAndWhiteOrGrayMode;
                this.BlackAndWhiteOrGrayActive = preset.BlackAndWhiteOrGrayActive;
                this.ColorActive = preset.ColorActive;
                this.ScannerId = preset.ScannerId;
                this.ScannerSetting = LantavoDataContractCloner.Clone(preset.ScannerSetting);
                this.FilterChainMono = LantavoDataContractCloner.Clone(preset.FilterChainMono);
                this.FilterChainColor = LantavoDataContractCloner.Clone(preset.FilterChainColor);
            }
        }
    }
}
