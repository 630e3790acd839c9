namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// A tag of media or print modes.
    /// </summary>
    [DataContract]
    public class LantavoTag
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public string LocalizationKey { get; set; }

        [DataMember]
        public bool IsActive { get; set; }

        [DataMember]
        public LantavoTagType TagType { get; set; }
    }
}
