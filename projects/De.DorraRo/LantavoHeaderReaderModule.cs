namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// The module that reads a LANTAVO XML file (see <see cref="LantavoHeader"/>).
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlType(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public class LantavoHeaderReaderModule
    {
        [DataMember]
        public string Name { get; set; }
    }
}
