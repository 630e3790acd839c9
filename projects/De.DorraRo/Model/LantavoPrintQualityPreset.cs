using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A named print quality: colour mode, colour management, filter chains and the print mode tag
    /// the printer uses for it.
    /// </summary>
    [DataContract]
    public class LantavoPrintQualityPreset : LantavoListEntry
    {
        private LantavoPrintQualitySetting _setting = new LantavoPrintQualitySetting().CreateFilters();
        private LantavoPrintQualityPresetIconKey _iconKey;
        private int _printModeTagId = -1;

        /// <summary>
        /// The setting that the preset applies; its members are offered by the preset itself.
        /// </summary>
        [DataMember]
        public LantavoPrintQualitySetting Setting
        {
            get { return this._setting; }
            set { this.SetField(ref this._setting, value); }
        }

        [DataMember]
        public LantavoPrintQualityPresetIconKey IconKey
        {
            get { return this._iconKey; }
            set { this.SetField(ref this._iconKey, value); }
        }

        /// <summary>
        /// The print mode tag chosen for this quality, -1 for none.
        /// </summary>
        [DataMember]
        public int PrintModeTagId
        {
            get { return this._printModeTagId; }
            set { this.SetField(ref this._printModeTagId, value); }
        }

        public LantavoColorMode ColorMode
        {
            get { return this.Setting.ColorMode; }
            set { this.Setting.ColorMode = value; }
        }

        public LantavoColorManagementColorSpace ColorManagementColorSpace
        {
            get { return this.Setting.ColorManagementColorSpace; }
            set { this.Setting.ColorManagementColorSpace = value; }
        }

        public LantavoIccSetting IccSetting
        {
            get { return this.Setting.IccSetting; }
        }

        /// <summary>
        /// Writes the preset into a print quality setting; filter chains and ICC setting are
        /// copied, not shared. The id of the target stays.
        /// </summary>
        public void ApplySettingTo(LantavoPrintQualitySetting printQualitySetting)
        {
            if (printQualitySetting == null)
                throw new ArgumentNullException(nameof(printQualitySetting));
            var copy = this.Setting.DeepClone().CreateFilters();
            printQualitySetting.ColorMode = copy.ColorMode;
            printQualitySetting.ColorManagementColorSpace = copy.ColorManagementColorSpace;
            printQualitySetting.IccSetting = copy.IccSetting;
            printQualitySetting.FilterChainBlack = copy.FilterChainBlack;
            printQualitySetting.FilterChainGray = copy.FilterChainGray;
            printQualitySetting.FilterChainRgb = copy.FilterChainRgb;
            printQualitySetting.FilterChainCmyk = copy.FilterChainCmyk;
            printQualitySetting.FilterChainLab = copy.FilterChainLab;
        }

        /// <summary>
        /// Creates an unnamed preset from the print quality setting and print mode tag of a job area (copies).
        /// </summary>
        public static LantavoPrintQualityPreset ExtractPrintQualityPreset(LantavoJobArea jobArea)
        {
            if (jobArea == null)
                throw new ArgumentNullException(nameof(jobArea));
            return new LantavoPrintQualityPreset
            {
                Setting = (jobArea.PrintQualitySetting ?? new LantavoPrintQualitySetting()).DeepClone().CreateFilters(),
                PrintModeTagId = jobArea.PrintModeIdentifier != null ? (int)jobArea.PrintModeIdentifier.TagId : -1
            };
        }

        /// <summary>
        /// True when the preset describes the given setting: the same colour mode and colour management space, for the
        /// given print mode tag (a preset without tag, -1, fits every tag).
        /// </summary>
        public bool IsFitting(LantavoPrintQualitySetting printQualitySetting, long printModeTagId)
        {
            return printQualitySetting != null && this.Setting != null
                && (this.PrintModeTagId == -1 || this.PrintModeTagId == printModeTagId)
                && this.Setting.ColorMode == printQualitySetting.ColorMode
                && this.Setting.ColorManagementColorSpace == printQualitySetting.ColorManagementColorSpace;
        }

        /// <summary>
        /// Copies the entry; the setting of another print quality preset is copied, not shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var preset = other as LantavoPrintQualityPreset;
            if (preset != null)
            {
                this.Setting = preset.Setting?.DeepClone();
                this.IconKey = preset.IconKey;
                this.PrintModeTagId = preset.PrintModeTagId;
            }
        }
    }
}
