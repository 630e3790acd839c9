using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A named HP-GL rendering setting.
    /// </summary>
    [DataContract]
    public class LantavoHpglPreset : LantavoListEntry
    {
        private LantavoHpglSetting _setting = new LantavoHpglSetting();

        [DataMember]
        public LantavoHpglSetting Setting
        {
            get { return this._setting; }
            set { this.SetField(ref this._setting, value); }
        }

        /// <summary>
        /// Copies the entry; the setting of another HP-GL preset is copied, not shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var preset = other as LantavoHpglPreset;
            if (preset != null)
                this.Setting = LantavoDataContractCloner.Clone(preset.Setting);
        }
    }
}
