namespace De.DorraRo.PresetImportExport
{
    using System.Runtime.Serialization;

    using De.DorraRo.Model;

    /// <summary>
    /// A list entry that the user can leave out of an import or export.
    /// </summary>
    [DataContract]
    public class LantavoEnabledListEntry
    {
        public LantavoEnabledListEntry()
        {
        }

        public LantavoEnabledListEntry(ILantavoListEntry listEntry)
        {
            this.ListEntry = listEntry;
            this.IsEnabled = true;
        }

        [DataMember]
        public ILantavoListEntry ListEntry { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }
    }
}
