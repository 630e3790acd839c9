namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// Which template a new job item is built from.
    /// </summary>
    [DataContract]
    public class LantavoTemplateRequestOption
    {
        [DataMember]
        public LantavoJobTypes JobType { get; set; }

        [DataMember]
        public LantavoTemplateType RequestedTemplateType { get; set; }

        /// <summary>
        /// The template for <see cref="LantavoTemplateType.Specified"/>.
        /// </summary>
        [DataMember]
        public Guid TemplateId { get; set; }

        [DataMember]
        public bool CreateWorkingTemplate { get; set; }
    }
}
