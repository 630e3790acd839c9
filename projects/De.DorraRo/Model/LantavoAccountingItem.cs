namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A value of an accounting field (e.g. a project or department) that may be protected by a password.
    /// </summary>
    [DataContract(IsReference = true)]
    public class LantavoAccountingItem : LantavoPasswordAccountingBase
    {
        [DataMember]
        public int AccountingTagId { get; set; }

        [DataMember]
        public LantavoAccountingTag AccountingTag { get; set; }

        /// <summary>
        /// Copies the content of <paramref name="other"/>; returns true if anything changed.
        /// </summary>
        public bool CopyContentFrom(LantavoAccountingItem other, bool excludeReferences = false, bool excludeId = false, params string[] excludedProperties)
        {
            return this.CopyContentFromBase(other, excludeReferences, excludeId, excludedProperties);
        }
    }
}
