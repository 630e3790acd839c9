namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// One version of a medium.
    /// </summary>
    [DataContract]
    public class LantavoMediaInfoVersion
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string LocalizationKey { get; set; }

        [DataMember]
        public string GffMediaId { get; set; }

        [DataMember]
        public LantavoMediaType MediaType { get; set; }

        [DataMember]
        public Collection<LantavoMediaColorantCompatibility> MediaColorantCompatibilities { get; set; }

        /// <summary>
        /// A copy of this version without its colorant compatibilities.
        /// </summary>
        public LantavoMediaInfoVersion CloneWithoutColorantCompatibilities()
        {
            var result = (LantavoMediaInfoVersion)this.MemberwiseClone();
            result.MediaColorantCompatibilities = null;
            return result;
        }
    }
}
