namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    /// <summary>
    /// The name and version (e.g. "1.2.3") of a LANTAVO XML file (see <see cref="LantavoHeader"/>).
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlType(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public class LantavoHeaderXmlFile
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Version { get; set; }
    }
}
