namespace De.DorraRo.PresetImportExport
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using De.DorraRo.Model;

    /// <summary>
    /// The list entries of one type (named by <see cref="FullName"/>) in a preset export, with the
    /// files they need.
    /// </summary>
    [DataContract]
    public class LantavoListEntriesContainer
    {
        public LantavoListEntriesContainer()
        {
            this.Entries = new List<ILantavoListEntry>();
        }

        public LantavoListEntriesContainer(Type entryType)
            : this()
        {
            if (entryType == null)
                throw new ArgumentNullException(nameof(entryType));
            this.FullName = entryType.FullName;
        }

        /// <summary>
        /// The full type name of the entries.
        /// </summary>
        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public List<ILantavoListEntry> Entries { get; set; }

        /// <summary>
        /// The files the entries need; null when there are none.
        /// </summary>
        [DataMember]
        public List<LantavoBinaryEntryContainer> Resources { get; set; }

        public void Add(ILantavoListEntry entry)
        {
            this.Entries.Add(entry);
        }

        public void Add(IEnumerable<ILantavoListEntry> entries)
        {
            this.Entries.AddRange(entries);
        }

        /// <summary>
        /// Sets the id of every entry to 0, so that the entries are added as new entries where they
        /// are imported.
        /// </summary>
        public void ResetIds()
        {
            foreach (var entry in this.Entries)
            {
                entry.Id = 0;
            }
        }
    }
}
