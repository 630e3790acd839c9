namespace De.DorraRo
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// The module that reads a LANTAVO XML file (see <see cref="LantavoHeader"/>).
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public class LantavoHeaderReaderModule
    {
        public string Name { get; set; }
    }
}
