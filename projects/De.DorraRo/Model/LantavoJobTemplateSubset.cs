namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// What lists of templates show of a template: its ID, name and job type.
    /// </summary>
    [DataContract]
    public class LantavoJobTemplateSubset
    {
        /// <summary>
        /// Compares template subsets by their IDs.
        /// </summary>
        public static readonly IEqualityComparer<LantavoJobTemplateSubset> IdComparer = new LantavoJobTemplateSubsetIdComparer();

        public LantavoJobTemplateSubset()
        {
        }

        public LantavoJobTemplateSubset(LantavoJobTemplate template)
        {
            this.Id = template.Id;
            this.DisplayName = template.DisplayName;
            this.TemplateType = template.TemplateType;
            this.JobType = template.JobItem?.JobType ?? LantavoJobTypes.None;
            this.UserSid = template.JobItem?.AccountingSetting?.UserSid;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public LantavoTemplateType TemplateType { get; set; }

        [DataMember]
        public LantavoJobTypes JobType { get; set; }

        /// <summary>
        /// The SID of the user whose job the template was made from.
        /// </summary>
        [DataMember]
        public string UserSid { get; set; }

        /// <summary>
        /// Takes over the values of another subset.
        /// </summary>
        public void CopyContentFrom(LantavoJobTemplateSubset other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            this.Id = other.Id;
            this.DisplayName = other.DisplayName;
            this.TemplateType = other.TemplateType;
            this.JobType = other.JobType;
            this.UserSid = other.UserSid;
        }

        private sealed class LantavoJobTemplateSubsetIdComparer : IEqualityComparer<LantavoJobTemplateSubset>
        {
            public bool Equals(LantavoJobTemplateSubset x, LantavoJobTemplateSubset y)
            {
                return ReferenceEquals(x, y) || (x != null && y != null && x.Id == y.Id);
            }

            public int GetHashCode(LantavoJobTemplateSubset obj)
            {
                return obj?.Id.GetHashCode() ?? 0;
            }
        }
    }
}
