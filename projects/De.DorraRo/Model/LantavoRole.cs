namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A role of the user accounting: a named set of features that users are given.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoRole : LantavoAccountingBase
    {
        /// <summary>
        /// Compares roles by their id.
        /// </summary>
        public static IEqualityComparer<LantavoRole> IdComparer { get; } = new LantavoIdComparer<LantavoRole>(x => x.Id);

        [DataMember]
        public string LocalizationKey { get; set; }

        [DataMember]
        public bool AllowRename { get; set; } = true;

        [DataMember]
        public bool AllowDelete { get; set; } = true;

        [DataMember]
        public List<LantavoFeature> Features { get; set; } = new List<LantavoFeature>();

        /// <summary>
        /// Replaces the features by the instances of <paramref name="features"/> with the same ids; unknown features are dropped.
        /// </summary>
        public void UpdateFeatureReferences(IEnumerable<LantavoFeature> features)
        {
            var available = features.ToList();
            var updated = this.Features.Select(x => available.FirstOrDefault(y => y.Id == x.Id)).Where(x => x != null).ToList();
            this.Features.Clear();
            this.Features.AddRange(updated);
        }

        /// <summary>
        /// Copies the content of <paramref name="other"/>; returns true if anything changed.
        /// </summary>
        public bool CopyContentFrom(LantavoRole other, bool excludeReferences = false, bool excludeId = false, params string[] excludedProperties)
        {
            return this.CopyContentFromBase(other, excludeReferences, excludeId, excludedProperties);
        }
    }
}
