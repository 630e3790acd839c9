namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A feature (function) of the system that roles grant; <see cref="Key"/> names it in claims and licences.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoFeature : LantavoAccountingBase
    {
        /// <summary>
        /// Compares features by their id.
        /// </summary>
        public static IEqualityComparer<LantavoFeature> IdComparer { get; } = new LantavoIdComparer<LantavoFeature>(x => x.Id);

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string LocalizationKey { get; set; }

        /// <summary>
        /// Gets or sets whether the feature may be given to and taken from roles.
        /// </summary>
        [DataMember]
        public bool IsReassignable { get; set; }

        /// <summary>
        /// Gets or sets whether the feature needs a licence.
        /// </summary>
        [DataMember]
        public bool IsLicenseRelevant { get; set; }

        /// <summary>
        /// Copies the content of <paramref name="other"/>; returns true if anything changed.
        /// </summary>
        public bool CopyContentFrom(LantavoFeature other, bool excludeReferences = false, bool excludeId = false, params string[] excludedProperties)
        {
            return this.CopyContentFromBase(other, excludeReferences, excludeId, excludedProperties);
        }
    }
}
