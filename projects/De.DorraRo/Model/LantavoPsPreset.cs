using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A named PostScript rendering setting.
    /// </summary>
    [DataContract]
    public class LantavoPsPreset : LantavoListEntry
    {
        private LantavoPsSetting _setting = new LantavoPsSetting();

        [DataMember]
        public LantavoPsSetting Setting
        {
            get { return this._setting; }
            set { this.SetField(ref this._setting, value); }
        }

        /// <summary>
        /// Copies the entry; the setting of another PostScript preset is copied, not shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var preset = other as LantavoPsPreset;
            if (preset != null)
                this.Setting = LantavoDataContractCloner.Clone(preset.Setting);
        }
    }
}
