using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// An e-mail print preset: a mailbox whose attachments are printed as jobs of its user.
    /// </summary>
    [DataContract]
    public class LantavoEmailPrintPreset : LantavoListEntry
    {
        private LantavoEmailPrintSetting _setting = new LantavoEmailPrintSetting();

        [DataMember]
        public LantavoEmailPrintSetting Setting
        {
            get { return this._setting; }
            set { this.SetField(ref this._setting, value); }
        }

        /// <summary>
        /// Copies the entry; the setting of another e-mail print preset is copied, not shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var preset = other as LantavoEmailPrintPreset;
            if (preset != null)
                this.Setting = LantavoDataContractCloner.Clone(preset.Setting);
        }
    }
}
