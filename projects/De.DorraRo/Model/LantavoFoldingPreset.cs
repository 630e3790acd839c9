using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A named folding setting: whether printed sheets are folded and, per roll width, how.
    /// </summary>
    [DataContract]
    public class LantavoFoldingPreset : LantavoListEntry
    {
        private bool _doFolding;
        private bool _useLegendPosition;
        private LantavoFoldingPresetIconKey _iconKey;
        private List<LantavoRollWidthMapping> _rollWidthMappings = new List<LantavoRollWidthMapping>();

        [DataMember]
        public bool DoFolding
        {
            get { return this._doFolding; }
            set { this.SetField(ref this._doFolding, value); }
        }

        /// <summary>
        /// Whether images are turned so that their legend ends up where the mapping says.
        /// </summary>
        [DataMember]
        public bool UseLegendPosition
        {
            get { return this._useLegendPosition; }
            set { this.SetField(ref this._useLegendPosition, value); }
        }

        [DataMember]
        public LantavoFoldingPresetIconKey IconKey
        {
            get { return this._iconKey; }
            set { this.SetField(ref this._iconKey, value); }
        }

        [DataMember]
        public List<LantavoRollWidthMapping> RollWidthMappings
        {
            get { return this._rollWidthMappings; }
            set { this.SetField(ref this._rollWidthMappings, value); }
        }

        /// <summary>
        /// Copies the entry; the roll width mappings of another folding preset are copied, not
        /// shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var preset = other as LantavoFoldingPreset;
            if (preset != null)
            {
                this.DoFolding = preset.DoFolding;
                this.UseLegendPosition = preset.UseLegendPosition;
                this.IconKey = preset.IconKey;
                this.RollWidthMappings = (preset.RollWidthMappings ?? new List<LantavoRollWidthMapping>()).Select(LantavoDataContractCloner.Clone).ToList();
            }
        }
    }
}
