namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Identifies a print mode version of a medium.
    /// </summary>
    [DataContract]
    public class LantavoMediaPrintModeIdentifier
    {
        [DataMember]
        public int MediaGroupId { get; set; }

        [DataMember]
        public long MediaId { get; set; }

        [DataMember]
        public long MediaVersionId { get; set; }

        [DataMember]
        public LantavoColorantTypes ColorantType { get; set; }

        [DataMember]
        public int PrintModeId { get; set; }

        [DataMember]
        public int PrintModeVersionId { get; set; }
    }
}
