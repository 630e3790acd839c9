using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A named technical label.
    /// </summary>
    [DataContract]
    public class LantavoTechnicalLabelPreset : LantavoListEntry
    {
        private LantavoTechnicalLabel _setting = new LantavoTechnicalLabel();
        private LantavoTechnicalLabelPresetIconKey _iconKey;

        [DataMember]
        public LantavoTechnicalLabel Setting
        {
            get { return this._setting; }
            set { this.SetField(ref this._setting, value); }
        }

        [DataMember]
        public LantavoTechnicalLabelPresetIconKey IconKey
        {
            get { return this._iconKey; }
            set { this.SetField(ref this._iconKey, value); }
        }

        /// <summary>
        /// Copies the entry; the label of another technical label preset is copied, not shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var preset = other as LantavoTechnicalLabelPreset;
            if (preset != null)
            {
                this.Setting = LantavoDataContractCloner.Clone(preset.Setting);
                this.IconKey = preset.IconKey;
            }
        }
    }
}
