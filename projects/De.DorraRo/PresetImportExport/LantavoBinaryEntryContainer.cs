namespace De.DorraRo.PresetImportExport
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A file carried in a preset export (e.g. a stamp image): its name, what kind of resource it
    /// is, and its content.
    /// </summary>
    [DataContract]
    public class LantavoBinaryEntryContainer
    {
        public LantavoBinaryEntryContainer()
        {
        }

        public LantavoBinaryEntryContainer(string nameOfEntry, string nameOfType, byte[] data)
        {
            this.NameOfEntry = nameOfEntry;
            this.NameOfType = nameOfType;
            this.Data = data;
        }

        /// <summary>
        /// The file name of the resource.
        /// </summary>
        [DataMember]
        public string NameOfEntry { get; set; }

        /// <summary>
        /// The tag that tells what the resource is used for.
        /// </summary>
        [DataMember]
        public string NameOfType { get; set; }

        [DataMember]
        public byte[] Data { get; set; }
    }
}
