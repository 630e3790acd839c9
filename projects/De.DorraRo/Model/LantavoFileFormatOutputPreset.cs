using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A named output file type for scans.
    /// </summary>
    [DataContract]
    public class LantavoFileFormatOutputPreset : LantavoListEntry
    {
        private LantavoFileFormatOutputSetting _setting;
        private LantavoOutputFileTypeIconKey _iconKey;

        public LantavoFileFormatOutputPreset()
            : this(new LantavoFileFormatOutputSetting())
        {
        }

        public LantavoFileFormatOutputPreset(LantavoFileFormatOutputSetting setting)
        {
            this._setting = setting;
        }

        [DataMember]
        public LantavoFileFormatOutputSetting Setting
        {
            get { return this._setting; }
            set { this.SetField(ref this._setting, value); }
        }

        [DataMember]
        public LantavoOutputFileTypeIconKey IconKey
        {
            get { return this._iconKey; }
            set { this.SetField(ref this._iconKey, value); }
        }

        /// <summary>
        /// True when another output preset has the same name, icon and setting (ids are not compared).
        /// </summary>
        public bool ContentEquals(LantavoFileFormatOutputPreset other)
        {
            return other != null && this.DisplayName == other.DisplayName && this.IconKey == other.IconKey
                && (this.Setting == null ? other.Setting == null : this.Setting.ContentEquals(other.Setting));
        }

        /// <summary>
        /// Copies the entry; the setting of another output preset is copied, not shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var preset = other as LantavoFileFormatOutputPreset;
            if (preset != null)
            {
                this.Setting = LantavoDataContractCloner.Clone(preset.Setting);
                this.IconKey = preset.IconKey;
            }
        }
    }
}
