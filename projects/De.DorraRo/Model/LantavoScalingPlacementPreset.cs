using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A named scaling and placement.
    /// </summary>
    [DataContract]
    public class LantavoScalingPlacementPreset : LantavoListEntry
    {
        private LantavoScalingPlacementSetting _setting = new LantavoScalingPlacementSetting();

        [DataMember]
        public LantavoScalingPlacementSetting Setting
        {
            get { return this._setting; }
            set { this.SetField(ref this._setting, value); }
        }

        /// <summary>
        /// Copies the entry; the setting of another scaling preset is copied, not shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var preset = other as LantavoScalingPlacementPreset;
            if (preset != null)
                this.Setting = LantavoDataContractCloner.Clone(preset.Setting);
        }
    }
}
