namespace De.DorraRo
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// The name and version (e.g. "1.2.3") of a LANTAVO XML file (see <see cref="LantavoHeader"/>).
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public class LantavoHeaderXmlFile
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }
}
