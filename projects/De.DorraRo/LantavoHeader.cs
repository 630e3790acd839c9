namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// The header of the LANTAVO XML files (printer, media, lists): which file in which version,
    /// written when, and which module reads it.
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlType(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    [XmlRoot(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public class LantavoHeader
    {
        public LantavoHeader()
        {
            this.XmlFile = new LantavoHeaderXmlFile();
            this.ReaderModule = new LantavoHeaderReaderModule();
        }

        /// <summary>
        /// The name and version of the file.
        /// </summary>
        [DataMember]
        public LantavoHeaderXmlFile XmlFile { get; set; }

        /// <summary>
        /// The module that reads the file.
        /// </summary>
        [DataMember]
        public LantavoHeaderReaderModule ReaderModule { get; set; }

        /// <summary>
        /// When the file was written.
        /// </summary>
        [DataMember]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// The version of the layout of a preset export file.
        /// </summary>
        [DataMember]
        public string HeaderVersion { get; set; }
    }
}
