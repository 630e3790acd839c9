using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A named stamp.
    /// </summary>
    [DataContract]
    public class LantavoStampPreset : LantavoListEntry
    {
        private LantavoStampSetting _setting = new LantavoStampSetting();
        private LantavoStampPresetIconKey _iconKey;

        [DataMember]
        public LantavoStampSetting Setting
        {
            get { return this._setting; }
            set { this.SetField(ref this._setting, value); }
        }

        [DataMember]
        public LantavoStampPresetIconKey IconKey
        {
            get { return this._iconKey; }
            set { this.SetField(ref this._iconKey, value); }
        }

        /// <summary>
        /// Copies the entry; the setting of another stamp preset is copied, not shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var preset = other as LantavoStampPreset;
            if (preset != null)
            {
                this.Setting = preset.Setting == null ? null : new LantavoStampSetting(preset.Setting);
                this.IconKey = preset.IconKey;
            }
        }
    }
}
