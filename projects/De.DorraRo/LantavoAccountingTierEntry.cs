namespace De.DorraRo
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.DorraRo.Model;

    /// <summary>
    /// An accounting tier: printed area of colour or monochrome prints whose ink coverage lies above the
    /// tier's minimum and up to its maximum (percent).
    /// </summary>
    [DataContract]
    public class LantavoAccountingTierEntry : LantavoListEntry
    {
        private bool _isColor;
        private double _minimumCoverage;
        private double _maximumCoverage;

        [DataMember]
        public bool IsColor
        {
            get { return this._isColor; }
            set { this.SetField(ref this._isColor, value); }
        }

        [DataMember]
        public double MinimumCoverage
        {
            get { return this._minimumCoverage; }
            set { this.SetField(ref this._minimumCoverage, value); }
        }

        [DataMember]
        public double MaximumCoverage
        {
            get { return this._maximumCoverage; }
            set { this.SetField(ref this._maximumCoverage, value); }
        }

        /// <summary>
        /// Orders the tiers (monochrome before colour, then by maximum coverage), makes each tier begin where
        /// the one before of its kind ends (the first at 0) and numbers them in that order.
        /// </summary>
        public static void ConsolidateTiers(List<LantavoAccountingTierEntry> tiers)
        {
            var ordered = tiers.OrderBy(x => x.IsColor).ThenBy(x => x.MaximumCoverage).ToList();
            tiers.Clear();
            tiers.AddRange(ordered);
            for (int i = 0; i < tiers.Count; i++)
            {
                bool followsSameKind = i > 0 && tiers[i - 1].IsColor == tiers[i].IsColor;
                tiers[i].MinimumCoverage = followsSameKind ? tiers[i - 1].MaximumCoverage : 0.0;
                tiers[i].Id = i + 1;
                tiers[i].Order = i;
            }
        }

        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var tier = other as LantavoAccountingTierEntry;
            if (tier != null)
            {
                this.IsColor = tier.IsColor;
                this.MinimumCoverage = tier.MinimumCoverage;
                this.MaximumCoverage = tier.MaximumCoverage;
            }
        }
    }
}
