namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// A list of files and folders of an installation (e.g. GraphicsEngineFiles.xml, SystemLogFolders.xml): its
    /// header with name and version, and one entry per file, folder or file pattern, relative to a base folder.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    [XmlRoot(Namespace = "http://tempuri.org/LantavoXml.xsd")]
    public class LantavoFileList
    {
        public LantavoFileList()
        {
            this.LantavoHeader = new LantavoHeader();
            this.Entries = new List<string>();
        }

        public LantavoHeader LantavoHeader { get; set; }

        /// <summary>
        /// The files, folders (with all their files) and file patterns (e.g. "*.xml") of the list.
        /// </summary>
        [XmlArrayItem("Entry")]
        public List<string> Entries { get; set; }
    }
}
