namespace De.DorraRo
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// The header of the LANTAVO XML files (printer, media, lists): which file in which version,
    /// written when, and which module reads it.
    /// </summary>
    [Serializable]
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
        public LantavoHeaderXmlFile XmlFile { get; set; }

        /// <summary>
        /// The module that reads the file.
        /// </summary>
        public LantavoHeaderReaderModule ReaderModule { get; set; }

        /// <summary>
        /// When the file was written.
        /// </summary>
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// The version of the layout of a preset export file.
        /// </summary>
        public string HeaderVersion { get; set; }
    }
}
