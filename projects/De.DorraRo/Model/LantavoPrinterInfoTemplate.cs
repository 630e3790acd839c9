namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Paths and media group of a printer model.
    /// </summary>
    [DataContract]
    public class LantavoPrinterInfoTemplate
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public int MediaGroupId { get; set; }

        [DataMember]
        public string BasePath { get; set; }

        [DataMember]
        public string BidiPath { get; set; }

        [DataMember]
        public string MediaPath { get; set; }

        [DataMember]
        public string MediaTemplatesPath { get; set; }

        [DataMember]
        public string ResourcePath { get; set; }
    }
}
